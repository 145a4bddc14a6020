using System;

namespace ALNORIA.Helpers
{
	/// <summary>
	/// This class provides methods for CRC-32 calculations like ALNORIA uses.
	/// </summary>
	public static class Crc32
	{
		private static uint[] RevCrcTable;
		private static uint[] CrcTable;
		private static bool TablesReady;
		/// <summary>
		/// Standard CRC-32 polynomial, MSB-first, without reflection, initial value or final XOR.
		/// </summary>
		private const uint Crc32Polynom = 0x04C11DB7;

		/// <summary>
		/// Constructor
		/// Builds tables with 32 bit values for all possible crc. Speeds up following crc calculations.
		/// </summary>
		static Crc32()
		{
			RevCrcTable = new uint[256];
			CrcTable = new uint[256];
			TablesReady = false;
			CreateTables();
		}


		/// <summary>
		/// Builds tables with 32 bit values for all possible crc. Speeds up following crc calculations.
		/// </summary>
		private static void CreateTables()
		{
			if (TablesReady)
				return;

			//Normal Crc-32 CRC-step
			for (uint DataByte = 0; DataByte < 0x100; DataByte++)
			{
				// The byte enters at the top of the 32-bit register so the top bit test sees it
				// first.
				uint CrcByte = DataByte << 24;

				for (int I = 0; I < 8; I++)
				{
					if ((CrcByte & 0x80000000) != 0) CrcByte = Crc32Polynom ^ (CrcByte << 1);
					else CrcByte = CrcByte << 1;
				}

				CrcTable[DataByte] = CrcByte;
			}


			// Reverse CRC-32 CRC-step
			for (uint DataByte = 0; DataByte < 0x100; DataByte++)
			{
				uint CrcByte = DataByte;

				for (int I = 0; I < 8; I++)
				{
					// Inverse step: a set low bit shows the polynomial was applied; XOR it back,
					// shift right and restore the lost top bit.
					if ((CrcByte & 0x00000001) != 0) CrcByte = (CrcByte ^ Crc32Polynom) >> 1 | 0x80000000;
					else CrcByte = CrcByte >> 1;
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
		public static uint Calculate(byte data, uint crcRegister = 0)
		{
			// The top byte of the register, mixed with data, selects the table row; the rest
			// shifts up by 8. E.g. register 0, data 0x01 gives CrcTable[1].
			return (crcRegister << 8) ^ CrcTable[(int)(((crcRegister >> 24) ^ data) & 0x000000FF)];
		}

		/// <inheritdoc cref="Calculate(byte[], int, int, uint)"/>
		public static uint Calculate(byte[] data, uint crcRegister = 0)
		{
			return Calculate(data, 0, data.Length, crcRegister);
		}

		/// <inheritdoc cref="Calculate(byte[], int, int, uint)"/>
		public static uint Calculate(byte[] data, int start, int length, uint crcRegister = 0)
		{
			int end = start + length;
			// end < start also catches overflow of start + length; indexes past the array throw
			// inside the loop.
			if (start < 0 || end < start)
				throw new ArgumentException("start and length must be >= 0");

			for (int i = start; i < end; i++)
			{
				byte DataByte = data[i];
				crcRegister = (crcRegister << 8) ^ CrcTable[(int)(((crcRegister >> 24) ^ (byte)DataByte) & 0x000000FF)];
			}

			return crcRegister;
		}

		/// <inheritdoc cref="CalculateReverse(byte[], int, int, uint)"/>
		public static uint CalculateReverse(byte data, uint crcRegister = 0)
		{
			// Drops the low byte, undoes its table contribution and puts the data byte back at the
			// top, reversing one forward step.
			return (crcRegister >> 8) ^ (RevCrcTable[(crcRegister & 0x000000FF)]) ^ ((uint)data << 24);
		}

		/// <inheritdoc cref="CalculateReverse(byte[], int, int, uint)"/>
		public static uint CalculateReverse(byte[] data, uint crcRegister = 0)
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
		public static uint CalculateReverse(byte[] data, int start, int length, uint crcRegister = 0)
		{
			int end = start + length;
			if (start < 0 || end < start)
				throw new ArgumentException("start and length must be >= 0");

			// Processes bytes from last to first so it inverts Calculate over the same range.
			for (int i = end - 1; i >= start; i--)
			{
				byte DataByte = data[i];
				crcRegister = (crcRegister >> 8) ^ (RevCrcTable[(crcRegister & 0x000000FF)]) ^ ((uint)DataByte << 24);
			}

			return crcRegister;
		}

	} // EOF Crc32 class
}
