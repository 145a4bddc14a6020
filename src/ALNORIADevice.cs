/*
 * Holds the state of one addressed device and exposes it for data binding as raw byte and flag
 * properties, display strings and images chosen from shared static resources. Each raw setter
 * stores its value through SetProperty, which raises PropertyChanged only when the value differs.
 * The setter then raises change notices for the string or derived properties that read that field,
 * so bound views refresh them too. Mode, AccDir and Speed start at 0xff, which the string
 * properties treat as no value yet. Transport combines AccDir with ComDirection, so the setters of
 * both notify it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using ALNORIA.Properties;

namespace ALNORIA
{
    public class ALNORIADevice : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// These images are static, so they are loaded once from the resources and shared by every
        /// device instance; the image properties below only choose among them.
        /// </summary>
        public static Image m_img_up = Resources.up;
        public static Image m_img_down = Resources.down;
        public static Image m_img_ccw = Resources.ccw;
        public static Image m_img_cw = Resources.cw;
        public static Image m_img_rtl = Resources.righttoleft;
        public static Image m_img_ltr = Resources.lefttoright;

        public static Image m_img_in00 = Resources.in00;
        public static Image m_img_in01 = Resources.in01;
        public static Image m_img_in10 = Resources.in10;
        public static Image m_img_in11 = Resources.in11;

        public static Image m_img_err00 = Resources.err00;
        public static Image m_img_err01 = Resources.err01;
        public static Image m_img_err10 = Resources.err10;
        public static Image m_img_err11 = Resources.err11;

        public static Image m_img_fuse00 = Resources.fuse11;
        public static Image m_img_fuse01 = Resources.fuse10;
        public static Image m_img_fuse10 = Resources.fuse01;
        public static Image m_img_fuse11 = Resources.fuse00;

        private byte _Address;
        private uint _ProductId;
        private byte _CompatibleID;
        private byte _FirmwareVersion;
        private byte _Revision;
        /// <summary>
        /// 0xff marks a value not yet set: ModeString then returns "invalid", and AccDirString and
        /// SpeedString return an empty string.
        /// </summary>
        private byte _Mode = 0xff;
        private byte _AccDir = 0xff, _Speed = 0xff;
        private bool _In1, _In2, _Err1, _Err2, _Fuse1, _Fuse2, _comRight;

        /// <summary>
        /// Assigns the fields directly rather than through SetProperty, so construction raises no
        /// PropertyChanged events.
        /// </summary>
        public ALNORIADevice(byte address, uint productId, byte revision, byte firmwareVersion, byte compatibleID)
        {
            this._Address = address;
            this._ProductId = productId;
            this._Revision = revision;
            this._FirmwareVersion = firmwareVersion;
            this._CompatibleID = compatibleID;
        }

        #region Properties
        #region raw
        public byte Address 
        { 
            get => this._Address;
            // The notice for the derived string is raised on every set, even when SetProperty
            // found the value unchanged and raised nothing for Address itself; the other raw
            // setters follow the same pattern.
            set { this.SetProperty(ref this._Address, value, nameof(Address)); OnPropertyChanged(nameof(AddressString)); } 
        }
        public uint ProductID 
        { 
            get => this._ProductId;
            set { this.SetProperty(ref this._ProductId, value, nameof(ProductID)); OnPropertyChanged(nameof(ProductIDString)); } 
        }
        public byte CompatibleID 
        { 
            get => this._CompatibleID;
            set => this._CompatibleID = value; 
        }
        public byte FirmwareVersion 
        { 
            get => this._FirmwareVersion;
            set { this.SetProperty(ref this._FirmwareVersion, value, nameof(FirmwareVersion)); OnPropertyChanged(nameof(FirmwareString)); } 
        }

        public byte Revision
        {
            get => this._Revision;
            set { this.SetProperty(ref this._Revision, value, nameof(Revision)); OnPropertyChanged(nameof(RevisionString)); }
        }
        public byte Mode
        {
            get => this._Mode;
            set { this.SetProperty(ref this._Mode, value, nameof(Mode)); OnPropertyChanged(nameof(ModeString)); }
        }
        public byte AccDir
        {
            get => this._AccDir;
            // AccDir packs two values, so one change notifies Transport, Acceleration and
            // Direction as well as its string form.
            set { this.SetProperty(ref this._AccDir, value, nameof(AccDir)); OnPropertyChanged(nameof(Transport)); OnPropertyChanged(nameof(Acceleration)); OnPropertyChanged(nameof(Direction)); OnPropertyChanged(nameof(AccDirString)); }
        }
        public byte Speed
        {
            get => this._Speed;
            set { this.SetProperty(ref this._Speed, value, nameof(Speed)); OnPropertyChanged(nameof(SpeedString)); }
        }
        public bool In1
        {
            get => this._In1;
            set { this.SetProperty(ref this._In1, value, nameof(In1)); OnPropertyChanged(nameof(InString)); }
        }
        public bool In2
        {
            get => this._In2;
            set { this.SetProperty(ref this._In2, value, nameof(In2)); OnPropertyChanged(nameof(InString)); }
        }
        public bool Err1
        {
            get => this._Err1;
            set { this.SetProperty(ref this._Err1, value, nameof(Err1)); OnPropertyChanged(nameof(ErrString)); }
        }
        public bool Err2
        {
            get => this._Err2;
            set { this.SetProperty(ref this._Err2, value, nameof(Err2)); OnPropertyChanged(nameof(ErrString)); }
        }
        public bool Fuse1
        {
            get => this._Fuse1;
            set { this.SetProperty(ref this._Fuse1, value, nameof(Fuse1)); OnPropertyChanged(nameof(FuseString)); }
        }
        public bool Fuse2
        {
            get => this._Fuse2;
            set { this.SetProperty(ref this._Fuse2, value, nameof(Fuse2)); OnPropertyChanged(nameof(FuseString)); }
        }
        public bool ComDirection
        {
            get => this._comRight;
            // Transport depends on this flag as well as on Direction, so it is notified here too.
            set { this.SetProperty(ref this._comRight, value, nameof(ComDirection)); OnPropertyChanged(nameof(Transport)); OnPropertyChanged(nameof(ComDirectionString)); }
        }
        #endregion raw

        #region derived / string
		public string AddressString => this._Address.ToString();
        /// <summary>
        /// The product name is looked up again on each read rather than stored.
        /// </summary>
        public string ProductIDString => Products.GetProductName(_ProductId, false);
        public string RevisionString => this._Revision.ToString();
        /// <summary>
        /// 0xff is shown as "invalid"; any other value is shown as its decimal number.
        /// </summary>
        public string FirmwareString => this._FirmwareVersion == 0xff ? "invalid" : this._FirmwareVersion.ToString();
        public string ModeString
        {
            get
            {
                // Values 0 to 6 map to mode names; any other value, including the initial 0xff,
                // gives "invalid".
                switch (this.Mode)
                {
                    case 0: return "StandardAlnoria";
                    case 1: return "StandardAlnoria, Single";
                    case 2: return "EnhancedAlnoria";
                    case 3: return "EnhancedAlnoria, Single";
                    case 4: return "Transportation";
                    case 5: return "LongZone";
                    case 6: return "Direct Control";
                    default: return "invalid";
                }
            }
        }
        public string AccDirString => this._AccDir == 0xff ? "" : this._AccDir.ToString();
        public string SpeedString => this._Speed == 0xff ? "" : this._Speed.ToString();
        /// <summary>
        /// Acceleration is the remainder mod 5 and Direction is whether the value is 5 or more:
        /// AccDir 7 gives acceleration 2 with Direction true, and AccDir 3 gives acceleration 3
        /// with Direction false. The initial 0xff (255) gives acceleration 0 and Direction true.
        /// </summary>
        public byte Acceleration => (byte)(this._AccDir % 5);
        public bool Direction => this._AccDir >= 5;
        /// <summary>
        /// Exclusive or: Direction true with ComDirection true gives false, so TransportImage shows
        /// the down image; flipping either input gives true and the up image.
        /// </summary>
        public bool Transport => this.Direction ^ this.ComDirection;
        /// <summary>
        /// Each pair is shown as two digits separated by a space, first flag first; for example,
        /// In1 true and In2 false gives "1 0".
        /// </summary>
        public string InString => (this._In1 ? "1" : "0") + " " + (this._In2 ? "1" : "0");
        public string ErrString => (this._Err1 ? "1" : "0") + " " + (this._Err2 ? "1" : "0");
        public string FuseString => (this._Fuse1 ? "1" : "0") + " " + (this._Fuse2 ? "1" : "0");
        public string ComDirectionString => this._comRight ? "right to left" : "left to right";
        #endregion derived / string

        #region images
        public Image TransportImage => this.Transport ? m_img_up : m_img_down;
        public Image DirectionImage => this.Direction ? m_img_ccw : m_img_cw;
        public Image ComDirectionImage => this._comRight ? m_img_rtl : m_img_ltr;
        /// <summary>
        /// Chooses one of four images from the two flags, with the first flag as the first digit of
        /// the image field name; ErrImage and FuseImage follow the same scheme.
        /// </summary>
        public Image InImage
        {
            get
            {
                if (this.In1)
                {
                    return this.In2 ? m_img_in11 : m_img_in10;
                }
                return this.In2 ? m_img_in01 : m_img_in00;
            }
        }
        public Image ErrImage
        {
            get
            {
                if (this.Err1)
                {
                    return this.Err2 ? m_img_err11 : m_img_err10;
                }
                return this.Err2 ? m_img_err01 : m_img_err00;
            }
        }
        public Image FuseImage
        {
            get
            {
                if (this.Fuse1)
                {
                    return this.Fuse2 ? m_img_fuse11 : m_img_fuse10;
                }
                return this.Fuse2 ? m_img_fuse01 : m_img_fuse00;
            }
        }
        #endregion images
        #endregion Properties
        #region PropertyChanged
        /// <summary>
        /// The delegate is copied to a local before the null check, so a handler removed on another
        /// thread between the check and the call cannot cause a null reference.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            var handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Every caller here passes a byte, uint or bool, so Equals compares by value; assigning
        /// the same value leaves the field untouched and raises nothing.
        /// </summary>
        private void SetProperty<T>(ref T property, T newValue, string propertyName)
        {
            if (!property.Equals(newValue))
            {
                property = newValue;
                this.OnPropertyChanged(propertyName);
            }
        }
        #endregion
    }
}
