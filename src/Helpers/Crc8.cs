using System;

namespace ALNORIA.Helpers
{
	/// <summary>
	/// This class provides methods for CRC-8 calculations like ALNORIA uses.
	/// </summary>
	public static class Crc8
	{
		private static byte[] RevCrcTable;
		private static byte[] CrcTable;
		private static bool TablesReady;
		/// <summary>
		/// Polynomial x^8+x^2+x+1 in MSB-first form; the top bit is implicit.
		/// </summary>
		private const byte Crc8Polynom = 0x7;

		/// <summary>
		/// Constructor
		/// Builds tables with 8 bit values for all possible crc. Speeds up following crc calculations.
		/// </summary>
		static Crc8()
		{
			RevCrcTable = new byte[256];
			CrcTable = new byte[256];
			TablesReady = false;
			CreateTables();
		}


		/// <summary>
		/// Builds tables with 8 bit values for all possible crc. Speeds up following crc calculations.
		/// </summary>
		private static void CreateTables()
		{
			// Guard makes a second call a no-op, so the tables are filled once.
			if (TablesReady)
				return;

			//Normal Crc-8 CRC-step
			for (uint DataByte = 0; DataByte < 256; DataByte++)
			{
				byte CrcByte = (byte)DataByte;

				for (int I = 0; I < 8; I++)
				{
					// Shift out the top bit and fold in the polynomial when it was set; eight
					// steps process one whole byte.
					if ((CrcByte & 0x80) != 0) CrcByte = (byte)(Crc8Polynom ^ (CrcByte << 1));
					else CrcByte = (byte)(CrcByte << 1);
				}

				CrcTable[DataByte] = CrcByte;
			}

			// Reverse CRC-8 CRC-step
			for (uint DataByte = 0; DataByte < 256; DataByte++)
			{
				byte CrcByte = (byte)DataByte;

				for (int I = 0; I < 8; I++)
				{
					// Inverse of one forward step: a set low bit marks that the polynomial was
					// folded in, so undo it and restore the shifted-out top bit.
					if ((CrcByte & 0x01) != 0) CrcByte = (byte)((CrcByte ^ Crc8Polynom) >> 1 | 0x80);
					else CrcByte >>= 1;
				}

				RevCrcTable[DataByte] = CrcByte;
			}

			TablesReady = true;
		}

		/// <summary>
		/// Calculates the crc value for the given data. data may not be null
		/// </summary>
		/// <param name="data">The data</param>
		/// <param name="crcRegister">The previous crc value on top of which the new one should be calculated. Is 0 by default.</param>
		/// <returns>the crc value</returns>
		public static byte Calculate(byte data, byte crcRegister = 0)
		{
			// With the table, a whole byte is one lookup: index is register XOR data, e.g.
			// register 0 and data 0x01 give CrcTable[1].
			return CrcTable[crcRegister ^ data];
		}

		/// <inheritdoc cref="Calculate(byte[], int, int, byte)"/>
		public static byte Calculate(byte[] data, byte crcRegister = 0)
		{
			return Calculate(data, 0, data.Length, crcRegister);
		}

		/// <inheritdoc cref="Calculate(byte[], int, int, byte)"/>
		public static byte Calculate(byte[] data, int start, int length, byte crcRegister = 0)
		{
			int end = start + length;
			// end < start also catches an int overflow of start + length; an end past the array
			// throws IndexOutOfRangeException in the loop.
			if (start < 0 || end < start)
				throw new ArgumentException("start and length must be >= 0");

			for (int i = start; i < end; i++)
				crcRegister = CrcTable[crcRegister ^ data[i]];

			return crcRegister;
		}

		/// <inheritdoc cref="CalculateReverse(byte[], int, int, byte)"/>
		public static byte CalculateReverse(byte data, byte crcRegister = 0)
		{
			// Undoes one forward step: given the register after a byte, returns the register
			// before it, XORed with data.
			return (byte)(RevCrcTable[crcRegister] ^ data);
		}

		/// <inheritdoc cref="CalculateReverse(byte[], int, int, byte)"/>
		public static byte CalculateReverse(byte[] data, byte crcRegister = 0)
		{
			return CalculateReverse(data, 0, data.Length, crcRegister);
		}

		/// <summary>
		/// Reverse calculates the CRC for the given data. data may not be null.
		/// </summary>
		/// <param name="data">The data</param>
		/// <param name="start">The index in the array, where the reverse calculation is to start</param>
		/// <param name="length">The number of bytes to calculate crc value over before returning the result.</param>
		/// <param name="crcRegister">The previous crc value on top of which the new one should be calculated. Is 0 by default.</param>
		/// <returns>the reversed crc value</returns>
		public static byte CalculateReverse(byte[] data, int start, int length, byte crcRegister = 0)
		{
			int end = start + length;
			if (start < 0 || end < start)
				throw new ArgumentException("start and length must be >= 0");

			// Walks bytes from last to first, the inverse order of Calculate, so feeding a final
			// CRC yields the earlier register.
			for (int i = end - 1; i >= start; i--)
				crcRegister = (byte)(RevCrcTable[crcRegister] ^ data[i]);

			return crcRegister;
		}
	} // EOF Crc8 class
}
