using System;

namespace ALNORIA.Communication
{
	/// <summary>
	/// Abstract base class for the ALNORIA requests.
	/// Hold the entire protcol defenition for eaach request.
	/// </summary>
	public abstract class ALNORIARequest
	{
		/// <value>
		/// The CAN receiver address
		/// </value>
		protected abstract byte Receiver { get; }
		/// <value>
		/// The command byte, describing what the device must do.
		/// </value>
		protected abstract byte Command { get; }
		/// <value>
		/// The ALNORIA request payload. Can depend on the command.
		/// </value>
		protected abstract byte[] Payload { get; }
		/// <value>
		/// The ALNORIA request Payload length.
		/// </value>
		public byte PayloadLength
		{
			get
			{
				// A null payload counts as length 0; lengths above 255 are truncated by the byte
				// cast.
				return (Payload != null) ? (byte)Payload.Length : (byte)0;
			}
		}

		public byte[] GetRequestData()
		{
			byte PayloadLen = PayloadLength;
			// Frame is 3 header bytes, the payload and 1 CRC byte; with no payload that is 4
			// bytes.
			byte[] RequestData = new byte[3 + 1 + PayloadLen]; // Receiver + Command + PLEN + Payload + CRC8

			// Store all message values in byte arrary: Data = Rec | Cmd | PLen | Payload[0-n] | CRC8
			// Write Receiver value at first element
			RequestData[0] = Receiver;
			// Write Command value at next element
			RequestData[1] = Command;
			// Write Length of payload at next element
			RequestData[2] = PayloadLen;

			// Write Payload bytes.
			if (PayloadLen > 0)
				System.Buffer.BlockCopy(Payload, 0, RequestData, 3, PayloadLen);

			// Write CRC at the last element
			RequestData[PayloadLen + 3] = Helpers.Crc8.Calculate(RequestData, 0, PayloadLen + 3);


			return RequestData;
		} // EOF GetRequestData


	} // EOF ALNORIA request class



	/// <summary>
	/// ALNORIA request for setting the module in FW mode
	/// </summary>
	public class StartFirmwarModeRequest : ALNORIARequest
	{
		protected override byte Command { get { return 0x66; } }
		protected override byte[] Payload { get { return null; } }
				
		// This request must be broadcast request.		
		protected sealed override byte Receiver{ get { return 0x00; }	}		
	} // EOF StartFirmwarModeRequest class


	/// <summary>
	/// Abstract base class for all addressed ALNORIA requesta
	/// </summary>
	public abstract class AddressedALNORIARequest : ALNORIARequest
	{
		private byte _Address = 0;

		/// <summary>
		/// The device address to receive the request.
		/// Must not be the broadcast address 0xFF.
		/// </summary>
		/// <exception cref="ArgumentOutOfRangeException">The value must be smaller than 0xFF</exception>
		public byte Address
		{
			set
			{
				// 0xFF is reserved, so it is rejected; any other value, including 0, is accepted.
				if (value == 0xFF)
					throw new System.ArgumentOutOfRangeException("Address must be smaller than 0xFF");

				_Address = value;
			} // EOF Address setter
			get
			{
				return _Address;
			} // EOF Address getter
		} // EOF Address

		/// <inheritdoc cref="ALNORIARequest.Receiver"/>
		/// <remarks>Returns Address. This is an addressed request.</remarks>
		/// <see cref="Address"/>
		protected sealed override byte Receiver { get { return _Address; } }
	} // EOF AddressedALNORIARequest class



	/// <summary>
	/// ALNORIA request for enumerating devices form CAN bus master
	/// </summary>
	/// <remarks>
	/// The "new address" is not really a part of the request. It is only used when returning the response.
	/// The address byte in the ALNORIA request is the current (enumerator) address. Which will always be 0xFF in the first enumeration session.
	/// The "new addres" is used to assigned a new address to a device and included in the response required to let the master know the add address is occupied.
	/// </remarks>
	public class EnumerationRequest : AddressedALNORIARequest
	{
		protected override byte Command { get { return 0x61; } }

		/// <summary>
		/// Payload is NewAddress then ForwardCount; the properties write into this same array, so
		/// changes show in the next frame.
		/// </summary>
		private byte[] _payload = new byte[2] { 0x00, 0x00 }; 
		protected override byte[] Payload { get { return _payload; } }

		/// <value>
		/// The address to assigned to the next responding module
		/// </value>
		public byte NewAddress
		{
			set { _payload[0] = value; }
			get { return _payload[0]; }
		}

		/// <value>
		/// How far from the CAN bus master this request have been forwarded
		/// </value>
		public byte ForwardCount
		{
			set { _payload[1] = value; }
			get { return _payload[1]; }
		}
	} // EOF EnumerationRequest class


	/// <summary>
	/// ALNORIA Bus command to be broadcast as a forward, response BC_ErasePagesResponse, command must be broadcast
	/// </summary>
	public abstract class AddressedBroadcastAlnoriaRequest : ALNORIARequest
	{
		/// <summary>
		/// Starts at 0xFF until a device is set, so the default receiver is 0xFF.
		/// </summary>
		protected byte LastAddress = 0xFF;

		public byte LastAddressedDevice
		{
			set { LastAddress = value;  }
			get { return LastAddress; }
		}
		protected sealed override byte Receiver
		{
			get { return LastAddress; }
		}

	} // EOF AddressedBroadcastAlnoriaRequest class
	

	/// <summary>
	/// ALNORIA Bus command erase pages in persisten memory, response BC_ErasePagesResponse, command must be broadcast
	/// </summary>
	public class BC_ErasePagesRequest : AddressedBroadcastAlnoriaRequest
	{
		protected override byte Command { get { return 0x89; } }		
		/// <summary>
		/// Four payload bytes in the order: first device, operation id, start page, page count.
		/// </summary>
		private byte[] _payload = new byte[4];
		protected override byte[] Payload { get { return _payload; } }

		public byte FirstAddressedDevice { set { _payload[0] = value;} get { return _payload[0]; } }
		public byte OperationId { set { _payload[1] = value; } get { return _payload[1]; } }
		public byte StartPage { set { _payload[2] = value; } get { return _payload[2]; } }
		public byte PageCount { set { _payload[3] = value; } get { return _payload[3]; } }
	} // EOF BC_ErasePagesRequest class
} // EOF namespace
