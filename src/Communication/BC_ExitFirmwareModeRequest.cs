/*
 * Builds the 'e' broadcast request, whose one-byte payload holds the first addressed device;
 * Payload hands out the backing array itself.
 */
namespace ALNORIA.Communication
{
    public class BC_ExitFirmwareModeRequest : AddressedBroadcastAlnoriaRequest
    {
        protected override byte Command { get { return 0x65; } }    // 'e'
        protected override byte[] Payload { get { return _payload; } }
        
        public byte FirstAddressedDevice { get { return _payload[0]; } set { _payload[0] = value; } }

        private byte[] _payload = new byte[1];
    }
}
