/*
 * Builds the '@' operation-result request, a two-byte payload of first addressed device then
 * operation id, handed out as the backing array itself.
 */
namespace ALNORIA.Communication
{
    public class BC_GetOperationResultRequest : AddressedBroadcastAlnoriaRequest
    {
        protected override byte Command { get { return 0x40; } }    // '@'
        protected override byte[] Payload { get { return _payload; } }

        public byte FirstAddressedDevice { get { return _payload[0]; } set { _payload[0] = value; } }
        public byte OperationId { get { return _payload[1]; } set { _payload[1] = value; } }

        private byte[] _payload = new byte[2];
    }
}
