/*
 * Builds the 'D' info request with a one-byte payload naming the first addressed device; Parse
 * pads the 'D' reply to the extended layout.
 */
namespace ALNORIA.Communication
{
    public class BC_GetInfoExtRequest : AddressedBroadcastAlnoriaRequest
    {
        protected override byte Command { get { return 0x44; } }    // 'D'
        protected override byte[] Payload { get { return _payload; } }

        public byte FirstAddressedDevice { get { return _payload[0]; } set { _payload[0] = value; } }

        private byte[] _payload = new byte[1];
    }
}
