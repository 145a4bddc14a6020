/*
 * Builds the 0x85 request with a two-byte payload of first addressed device then operation id,
 * handed out as the backing array itself.
 */
namespace ALNORIA.Communication
{
    public class BC_ValidateApplicationRequest : AddressedBroadcastAlnoriaRequest
    {
        protected override byte Command { get { return 0x85; } }
        protected override byte[] Payload { get { return _payload; } }

        public byte FirstAddressedDevice { get { return _payload[0]; } set { _payload[0] = value; } }
        public byte OperationId { get { return _payload[1]; } set { _payload[1] = value; } }

        private byte[] _payload = new byte[2];
    }
}
