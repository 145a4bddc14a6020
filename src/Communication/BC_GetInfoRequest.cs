/*
 * Builds the 'C' info request with a one-byte payload naming the first addressed device; Parse
 * pads the 'C' reply with a zero compatible-ID byte.
 */
namespace ALNORIA.Communication
{
    public class BC_GetInfoRequest : AddressedBroadcastAlnoriaRequest
    {
        protected override byte Command { get { return 0x43; } }    // 'C'
        protected override byte[] Payload { get { return _payload; } }

        public byte FirstAddressedDevice { get { return _payload[0]; } set { _payload[0] = value; } }

        private byte[] _payload = new byte[1];
    }
}
