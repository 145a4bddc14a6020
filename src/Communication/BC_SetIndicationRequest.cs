/*
 * Builds the 0x86 indication request. Its four-byte payload holds the first addressed device, the
 * operation id and a 16-bit LED pattern that is rebuilt from Type and Leds on each read.
 */
using System;

namespace ALNORIA.Communication
{
    public class BC_SetIndicationRequest : AddressedBroadcastAlnoriaRequest
    {
        public enum IndicationType : byte
        {
            LedOff = 0,
            LedOn = 1,
            LedFlashing = 2
        }

        protected override byte Command { get { return 0x86; } }
        protected override byte[] Payload
        {
            get
            {
                // Type fills bits 14 and 15, Leds keeps only its low 10 bits, and the pattern is
                // stored low byte first. LedFlashing with Leds 0x0405 gives 0x8005, stored as
                // bytes 05 80.
                ushort ledPattern = (ushort)(((byte)Type << 14) | (Leds & 0x3ff));

                _payload[2] = (byte)(ledPattern & 0xff);
                _payload[3] = (byte)((ledPattern >> 8) & 0xff);

                return _payload;
            }
        }

        public byte FirstAddressedDevice { get { return _payload[0]; } set { _payload[0] = value; } }
        public byte OperationId { get { return _payload[1]; } set { _payload[1] = value; } }
        public IndicationType Type { get { return _type; } set { _type = value; } }
        public ushort Leds { get { return _leds; } set { _leds = value; } }
        

        private byte[] _payload = new byte[4];
        private IndicationType _type;
        private ushort _leds;
    }
}
