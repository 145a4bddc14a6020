/*
 * Loads the FTD2XX driver library at run time, binds its exported functions to delegates, and
 * exposes FTDI USB devices as port objects. A lazily created singleton holds the library handle
 * and the table of delegates. Public static methods list devices or open one by location or serial
 * number, and each successful open returns an InternalFTDIPort that carries the raw driver handle.
 * Every driver status passes through CheckResponse, which turns it into a typed exception. Each
 * port registers in the wrapper's open-port list and runs a background monitor that closes it once
 * driver queries fail; the wrapper's finalizer closes any ports still listed before freeing the
 * library.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace ALNORIA.Communication.FTDI
{

    /// <summary>
    /// The only constructor is private, so the static methods reach the loaded library only through
    /// the one instance that GetInstance creates.
    /// </summary>
    public class FTDIWrapper
    {
        #region FTD2XX WinAPI Imports
        /// <summary>
        /// Native loader calls used to load the driver by path at run time instead of binding it
        /// with DllImport, so a missing driver surfaces as an exception from the constructor.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern IntPtr LoadLibrary(string dllToLoad);
        [DllImport("kernel32.dll")]
        private static extern IntPtr GetProcAddress(IntPtr hModule, string procedureName);
        [DllImport("kernel32.dll")]
        private static extern bool FreeLibrary(IntPtr hModule);
        #endregion

        /// <summary>
        /// Delegates bound to driver exports in the constructor; ports call them through their Lib
        /// reference, so they are valid only while Ftd2Library stays loaded.
        /// </summary>
        private readonly tFT_CreateDeviceInfoList FT_CreateDeviceInfoList;
        private readonly tFT_GetDeviceInfoDetail FT_GetDeviceInfoDetail;
        private readonly tFT_OpenExLoc FT_OpenExLoc;
        private readonly tFT_OpenEx FT_OpenEx;
        private readonly tFT_SetDataCharacteristics FT_SetDataCharacteristics;
        private readonly tFT_SetFlowControl FT_SetFlowControl;
        private readonly tFT_SetBaudRate FT_SetBaudRate;
        private readonly tFT_GetComPortNumber FT_GetComPortNumber;
        private readonly tFT_Close FT_Close;
        private readonly tFT_Write FT_Write;
        private readonly tFT_Read FT_Read;
        private readonly tFT_SetTimeouts FT_SetTimeouts;
        private readonly tFT_Purge FT_Purge;
        private readonly tFT_GetStatus FT_GetStatus;
        private readonly tFT_ResetDevice FT_ResetDevice;
        private readonly tFT_SetEventNotification FT_SetEventNotification;
        private readonly tFT_GetDriverVersion FT_GetDriverVersion;
        private readonly tFT_SetBreakOn FT_SetBreakOn;
        private readonly tFT_SetBreakOff FT_SetBreakOff;
        private readonly tFT_GetModemStatus FT_GetModemStatus;

        /// <summary>
        /// Module handle returned by LoadLibrary; zero means the library is not loaded, and the
        /// finalizer resets it to zero after FreeLibrary.
        /// </summary>
        private IntPtr Ftd2Library = IntPtr.Zero;
        /// <summary>
        /// Every InternalFTDIPort adds itself here in its constructor and removes itself in Close;
        /// the list also serves as the lock object for Close.
        /// </summary>
        private List<InternalFTDIPort> openPorts = new List<InternalFTDIPort>();

        /// <summary>
        /// Values for the driver's open flags, which tell FT_OpenEx how to read its first argument:
        /// as a serial-number string or as a numeric location.
        /// </summary>
        private const uint FT_OPEN_BY_SERIAL_NUMBER = 1;
        private const uint FT_OPEN_BY_LOCATION = 4;

        #region DLL FCT POINTERS

        /// <summary>
        /// Looks up an export by name and wraps it as a delegate of type T; a missing export
        /// throws, so one absent function makes the whole constructor fail.
        /// </summary>
        private static T TryGetProc<T>(IntPtr library, string procName)
        {
            var pProc = GetProcAddress(library, procName);
            if (pProc == IntPtr.Zero)
            {
                throw new Exception("Failed to load function " + procName);
            }
            // GetDelegateForFunctionPointer returns a Delegate, and the cast through object lets
            // it be converted to the generic type T.
            return (T)(object)(Marshal.GetDelegateForFunctionPointer(pProc, typeof(T)));
        }

        #endregion

        /// <summary>
        /// All delegates use StdCall to match the calling convention of the functions the driver
        /// exports.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate FTDIStatus tFT_Close(IntPtr ftHandle);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate FTDIStatus tFT_ClrDtr(IntPtr ftHandle);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate FTDIStatus tFT_ClrRts(IntPtr ftHandle);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate FTDIStatus tFT_CreateDeviceInfoList(ref uint numdevs);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate FTDIStatus tFT_CyclePort(IntPtr ftHandle);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate FTDIStatus tFT_GetBitMode(IntPtr ftHandle, ref byte ucMode);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate FTDIStatus tFT_GetComPortNumber(IntPtr ftHandle, ref int dwComPortNumber);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate FTDIStatus tFT_GetDeviceInfo(IntPtr ftHandle, ref FTDIDevice pftType, ref uint lpdwID, byte[] pcSerialNumber, byte[] pcDescription, IntPtr pvDummy);
        /// <summary>
        /// The serial number and description are written into caller-supplied byte arrays, while
        /// flags, chip type, ID, location and handle come back through ref parameters.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate FTDIStatus tFT_GetDeviceInfoDetail(uint index, ref uint flags, ref FTDIDevice chiptype, ref uint id, ref uint locid, byte[] serialnumber, byte[] description, ref IntPtr ftHandle);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate FTDIStatus tFT_GetDriverVersion(IntPtr ftHandle, ref uint lpdwDriverVersion);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate FTDIStatus tFT_GetLatencyTimer(IntPtr ftHandle, ref byte ucLatency);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate FTDIStatus tFT_GetLibraryVersion(ref uint lpdwLibraryVersion);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate FTDIStatus tFT_GetModemStatus(IntPtr ftHandle, ref uint lpdwModemStatus);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate FTDIStatus tFT_GetQueueStatus(IntPtr ftHandle, ref uint lpdwAmountInRxQueue);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate FTDIStatus tFT_GetStatus(IntPtr ftHandle, ref uint lpdwAmountInRxQueue, ref uint lpdwAmountInTxQueue, ref uint lpdwEventStatus);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate FTDIStatus tFT_Open(uint index, ref IntPtr ftHandle);
        /// <summary>
        /// Both this delegate and tFT_OpenExLoc are bound to the same FT_OpenEx export; they differ
        /// only in whether the first argument goes out as a string or as a numeric location.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate FTDIStatus tFT_OpenEx(string devstring, uint dwFlags, ref IntPtr ftHandle);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate FTDIStatus tFT_OpenExLoc(uint devloc, uint dwFlags, ref IntPtr ftHandle);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate FTDIStatus tFT_Purge(IntPtr ftHandle, uint dwMask);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate FTDIStatus tFT_Read(IntPtr ftHandle, byte[] lpBuffer, uint dwBytesToRead, ref uint lpdwBytesReturned);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate FTDIStatus tFT_Reload(ushort wVID, ushort wPID);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate FTDIStatus tFT_Rescan();
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate FTDIStatus tFT_ResetDevice(IntPtr ftHandle);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate FTDIStatus tFT_ResetPort(IntPtr ftHandle);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate FTDIStatus tFT_RestartInTask(IntPtr ftHandle);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate FTDIStatus tFT_SetBaudRate(IntPtr ftHandle, uint dwBaudRate);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate FTDIStatus tFT_SetBitMode(IntPtr ftHandle, byte ucMask, byte ucMode);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate FTDIStatus tFT_SetBreakOff(IntPtr ftHandle);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate FTDIStatus tFT_SetBreakOn(IntPtr ftHandle);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate FTDIStatus tFT_SetChars(IntPtr ftHandle, byte uEventCh, byte uEventChEn, byte uErrorCh, byte uErrorChEn);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate FTDIStatus tFT_SetDataCharacteristics(IntPtr ftHandle, byte uWordLength, byte uStopBits, byte uParity);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate FTDIStatus tFT_SetDeadmanTimeout(IntPtr ftHandle, uint dwDeadmanTimeout);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate FTDIStatus tFT_SetDtr(IntPtr ftHandle);
        /// <summary>
        /// The event handle is passed as a SafeHandle, so the marshaller hands the driver the
        /// underlying wait handle.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate FTDIStatus tFT_SetEventNotification(IntPtr ftHandle, uint dwEventMask, SafeHandle hEvent);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate FTDIStatus tFT_SetFlowControl(IntPtr ftHandle, UInt16 usFlowControl, byte uXon, byte uXoff);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate FTDIStatus tFT_SetLatencyTimer(IntPtr ftHandle, byte ucLatency);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate FTDIStatus tFT_SetResetPipeRetryCount(IntPtr ftHandle, uint dwCount);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate FTDIStatus tFT_SetRts(IntPtr ftHandle);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate FTDIStatus tFT_SetTimeouts(IntPtr ftHandle, uint dwReadTimeout, uint dwWriteTimeout);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate FTDIStatus tFT_SetUSBParameters(IntPtr ftHandle, uint dwInTransferSize, uint dwOutTransferSize);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate FTDIStatus tFT_StopInTask(IntPtr ftHandle);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate FTDIStatus tFT_Write(IntPtr ftHandle, byte[] lpBuffer, uint dwBytesToWrite, ref uint lpdwBytesWritten);
    

        #region FTDIException Classes

        /// <summary>
        /// Common base for every error CheckResponse raises, so callers can catch all driver
        /// failures with one type.
        /// </summary>
        public class FTDIException : Exception
        {
            public FTDIException(string message) : base(message)
            {

            }
        }

        public class NoConnectionException : FTDIException
        {
            public NoConnectionException() : base("There is no device opened at the moment")
            { }
        }

        public class IoErrorException : FTDIException
        {
            public IoErrorException() : base("General IO Error")
            { }
        }

        public class DeviceNotFoundException : FTDIException
        {
            public DeviceNotFoundException() : base("Device Not Found")
            { }
        }

        public class DeviceNotOpenedException : FTDIException
        {
            public DeviceNotOpenedException() : base("Device not opened")
            { }
        }

        public class InvalidBaudrateException : FTDIException
        {
            public InvalidBaudrateException() : base("Invalid baudrate")
            { }
        }

        public class InvalidParameterException : FTDIException
        {
            public InvalidParameterException() : base("Invalid Parameter")
            { }
        }

        #endregion

        #region FTDIStatus Class
        /// <summary>
        /// Values follow in order from FT_OK = 0, so each member's position must match the numeric
        /// status code the driver returns; reordering them would misread every status.
        /// </summary>
        enum FTDIStatus
        {
            FT_OK = 0,
            FT_INVALID_HANDLE,
            FT_DEVICE_NOT_FOUND,
            FT_DEVICE_NOT_OPENED,
            FT_IO_ERROR,
            FT_INSUFFICIENT_RESOURCES,
            FT_INVALID_PARAMETER,
            FT_INVALID_BAUD_RATE,
            FT_DEVICE_NOT_OPENED_FOR_ERASE,
            FT_DEVICE_NOT_OPENED_FOR_WRITE,
            FT_FAILED_TO_WRITE_DEVICE,
            FT_EEPROM_READ_FAILED,
            FT_EEPROM_WRITE_FAILED,
            FT_EEPROM_ERASE_FAILED,
            FT_EEPROM_NOT_PRESENT,
            FT_EEPROM_NOT_PROGRAMMED,
            FT_INVALID_ARGS,
            FT_OTHER_ERROR
        };

        /// <summary>
        /// FT_OK returns normally; six statuses have their own exception types, and every other
        /// status, such as FT_INSUFFICIENT_RESOURCES, becomes a plain FTDIException reading
        /// "Unknown Error".
        /// </summary>
        private static void CheckResponse(FTDIStatus status)
        {
            switch (status)
            {
                case FTDIStatus.FT_OK:
                    return;
                case FTDIStatus.FT_IO_ERROR:
                    throw new IoErrorException();
                case FTDIStatus.FT_DEVICE_NOT_FOUND:
                    throw new DeviceNotFoundException();
                case FTDIStatus.FT_DEVICE_NOT_OPENED:
                    throw new DeviceNotOpenedException();
                case FTDIStatus.FT_INVALID_BAUD_RATE:
                    throw new InvalidBaudrateException();
                case FTDIStatus.FT_INVALID_HANDLE:
                    throw new NoConnectionException();
                case FTDIStatus.FT_INVALID_PARAMETER:
                    throw new InvalidParameterException();
                default:
                    throw new FTDIException("Unknown Error");
            }
        }
       
        #endregion

        /// <summary>
        /// Loads the driver and binds every delegate in one pass, so a constructed instance never
        /// has a null delegate field.
        /// </summary>
        private FTDIWrapper()
        {
            //Importing the driver of the FT DLL
            Ftd2Library = LoadLibrary("FTD2XX.DLL");
            if (Ftd2Library == IntPtr.Zero)
            {
                // Fallback when the normal DLL search fails: the file name is appended to the
                // folder holding the executing assembly.
                Ftd2Library = LoadLibrary(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + @"\FTD2XX.DLL");
            }
            if (Ftd2Library == IntPtr.Zero)
            {
                throw new DllNotFoundException("FTD2XX driver not found");
            }
            
            //Load the imported functions in the pointers
            FT_CreateDeviceInfoList = TryGetProc<tFT_CreateDeviceInfoList>(Ftd2Library, "FT_CreateDeviceInfoList");
            FT_GetDeviceInfoDetail = TryGetProc<tFT_GetDeviceInfoDetail>(Ftd2Library, "FT_GetDeviceInfoDetail");
            // Bound to the FT_OpenEx export; the FT_OPEN_BY_LOCATION flag passed by OpenByLocation
            // tells the driver to read the argument as a location.
            FT_OpenExLoc = TryGetProc<tFT_OpenExLoc>(Ftd2Library, "FT_OpenEx");
            FT_OpenEx = TryGetProc<tFT_OpenEx>(Ftd2Library, "FT_OpenEx");
            FT_SetDataCharacteristics = TryGetProc<tFT_SetDataCharacteristics>(Ftd2Library, "FT_SetDataCharacteristics");
            FT_SetFlowControl = TryGetProc<tFT_SetFlowControl>(Ftd2Library, "FT_SetFlowControl");
            FT_SetBaudRate = TryGetProc<tFT_SetBaudRate>(Ftd2Library, "FT_SetBaudRate");
            FT_Close = TryGetProc<tFT_Close>(Ftd2Library, "FT_Close");
            FT_GetComPortNumber = TryGetProc<tFT_GetComPortNumber>(Ftd2Library, "FT_GetComPortNumber");
            FT_Write = TryGetProc<tFT_Write>(Ftd2Library, "FT_Write");
            FT_Read = TryGetProc<tFT_Read>(Ftd2Library, "FT_Read");
            FT_SetTimeouts = TryGetProc<tFT_SetTimeouts>(Ftd2Library, "FT_SetTimeouts"); 
            FT_Purge = TryGetProc<tFT_Purge>(Ftd2Library, "FT_Purge"); 
            FT_GetStatus = TryGetProc<tFT_GetStatus>(Ftd2Library, "FT_GetStatus"); 
            FT_ResetDevice = TryGetProc<tFT_ResetDevice>(Ftd2Library, "FT_ResetDevice"); 
            FT_SetEventNotification = TryGetProc<tFT_SetEventNotification>(Ftd2Library, "FT_SetEventNotification"); 
            FT_GetDriverVersion = TryGetProc<tFT_GetDriverVersion>(Ftd2Library, "FT_GetDriverVersion"); 
            FT_SetBreakOn = TryGetProc<tFT_SetBreakOn>(Ftd2Library, "FT_SetBreakOn"); 
            FT_SetBreakOff = TryGetProc<tFT_SetBreakOff>(Ftd2Library, "FT_SetBreakOff"); 
            FT_GetModemStatus = TryGetProc<tFT_GetModemStatus>(Ftd2Library, "FT_GetModemStatus"); 
        }

        /// <summary>
        /// Created on first use by GetInstance and cleared by the finalizer, so a later GetInstance
        /// call loads the library again.
        /// </summary>
        private static FTDIWrapper instance = null;

        /// <summary>
        /// Runs when the instance is collected: it clears the singleton, closes remaining ports,
        /// then unloads the library that their delegates point into.
        /// </summary>
        ~FTDIWrapper()
        {
            instance = null;
            // Iterates over a copy because each Close removes its port from openPorts, which would
            // break enumeration of the live list.
            foreach (var port in openPorts.ToArray())
            {
                port.Close();
            }
            FreeLibrary(Ftd2Library);
            Ftd2Library = IntPtr.Zero;
        }

        static FTDIWrapper()
        {
        }


        /// <summary>
        /// Creates the wrapper on first call; a missing driver or export makes this throw from
        /// every public static method.
        /// </summary>
        private static FTDIWrapper GetInstance()
        {
            if (instance == null)
            {
                instance = new FTDIWrapper();             
            }
            return instance;
        }

        /// <summary>
        /// Port implementation that holds one open driver handle; every operation passes that
        /// handle to the wrapper's delegates and runs the status through CheckResponse.
        /// </summary>
        private class InternalFTDIPort : FTDIPort
        {
            private FTDIWrapper Lib;
            private IntPtr ftHandle = IntPtr.Zero;
            private System.ComponentModel.BackgroundWorker ConnectionMonitor;
            public event EventHandler Closed;

            /// <summary>
            /// Registers the port and starts its monitor before returning, so a port is listed and
            /// watched from the moment it exists.
            /// </summary>
            public InternalFTDIPort(FTDIWrapper lib, IntPtr deviceHandle)
            {
                // Both a loaded wrapper and a non-zero handle are required; otherwise the
                // constructor throws before anything is registered.
                if (lib == null || deviceHandle == IntPtr.Zero)
                {
                    throw new NullReferenceException();
                }
                lib.openPorts.Add(this);
                Lib = lib;
                ftHandle = deviceHandle;

                ConnectionMonitor = new System.ComponentModel.BackgroundWorker();
                ConnectionMonitor.DoWork += new System.ComponentModel.DoWorkEventHandler(ConnectionMonitor_DoWork);
                ConnectionMonitor.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(ConnectionMonitor_RunWorkerCompleted);
                ConnectionMonitor.RunWorkerAsync();
            }

            /// <summary>
            /// When the monitor loop ends, whether from a failing driver query or cancellation, the
            /// port closes itself and raises Closed.
            /// </summary>
            void ConnectionMonitor_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
            {
                Close();
            }

            /// <summary>
            /// Raised from inside Close while the lock on the port list is held.
            /// </summary>
            private void OnClose()
            {
                if (Closed != null) Closed(this, new EventArgs());
            }

            /// <summary>
            /// Polls the driver every 500 ms with a cheap version query; the first query that
            /// throws, for example after the device is unplugged and the handle goes invalid, ends
            /// the loop.
            /// </summary>
            void ConnectionMonitor_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
            {
                while (!e.Cancel)
                {
                    try
                    {
                        GetDriverVersion();
                    }
                    catch (Exception)
                    {
                        break;
                    }
                    System.Threading.Thread.Sleep(500);
                }
            }

            /// <summary>
            /// Closes the port if the owner never did; Close does nothing when the handle is
            /// already zero.
            /// </summary>
            ~InternalFTDIPort()
            {
                Close();
                Lib = null;
                ftHandle = IntPtr.Zero;
            }

            /// <summary>
            /// Settings go to the driver in a fixed order: framing, then flow control, then baud
            /// rate. The first call to fail throws, so later settings are not applied.
            /// </summary>
            public void SetMode(uint baudRate, FTDIDataBits dataBits, FTDIStopBits stopBits, FTDIParity parity, FTDIFlowControl flowControl)
            {
                byte databits = (byte)dataBits;
                byte stopbits = (byte)stopBits;
                byte parityBit = (byte)parity;
                CheckResponse(Lib.FT_SetDataCharacteristics(ftHandle, databits, stopbits, parityBit));

                UInt16 flow = (UInt16)flowControl;
                // Standard XON and XOFF control characters; the driver uses them only when the
                // flow control mode selects software handshaking.
                byte xon = 0x11;
                byte xoff = 0x13;
                CheckResponse(Lib.FT_SetFlowControl(ftHandle, flow, xon, xoff));

                CheckResponse(Lib.FT_SetBaudRate(ftHandle, baudRate));
            }

            /// <summary>
            /// Starts at -1 so the value returned stays -1 if the driver succeeds but leaves the
            /// number unchanged.
            /// </summary>
            public int GetCOMPort()
            {
                int com = -1;
                CheckResponse(Lib.FT_GetComPortNumber(ftHandle, ref com));
                return com;
            }

            public void Close()
            {
                // Guarded by IsOpen under a lock on the port list, so repeated calls from the
                // monitor, the finalizer and user code close the handle and raise Closed only once.
                lock (Lib.openPorts)
                {
                    if (IsOpen)
                    {
                        // The monitor is disposed before the handle is closed.
                        ConnectionMonitor.Dispose();
                        if (ftHandle != IntPtr.Zero)
                        {
                            Lib.FT_Close(ftHandle);
                        }
                        // Clearing the handle makes IsOpen false, which is what stops a second
                        // Close from running this block again.
                        ftHandle = IntPtr.Zero;
                        Lib.openPorts.Remove(this);
                        OnClose();
                    }
                }
            }

            /// <summary>
            /// The count is cast to uint; the driver reports how many bytes it actually wrote,
            /// which the caller should check.
            /// </summary>
            public uint Write(byte[] dataBuffer, int numBytesToWrite)
            {
                uint numBytesWritten = 0;
                CheckResponse(Lib.FT_Write(ftHandle, dataBuffer, (uint)numBytesToWrite, ref numBytesWritten));
                return numBytesWritten;
            }


            /// <summary>
            /// Returns the number of bytes the driver actually read, which can be less than
            /// requested.
            /// </summary>
            public uint Read(byte[] dataBuffer, uint numBytesToRead)
            {
                uint numBytesRead = 0;
                // Caps the request at the buffer size so the driver never writes past the array;
                // for example, asking for 20 bytes with an 8-byte buffer reads at most 8.
                if (dataBuffer.Length < numBytesToRead)
                    numBytesToRead = (uint)dataBuffer.Length;
                CheckResponse(Lib.FT_Read(ftHandle, dataBuffer, numBytesToRead, ref numBytesRead));
                return numBytesRead;
            }


            public void SetTimeouts(uint ReadTimeout, uint WriteTimeout)
            {
                CheckResponse(Lib.FT_SetTimeouts(ftHandle, ReadTimeout, WriteTimeout));
            }

            public void Purge(FTDIPurgeMode purgemask)
            {
                CheckResponse(Lib.FT_Purge(ftHandle, (uint)purgemask));
            }

            /// <summary>
            /// FT_GetStatus fills receive count, transmit count and event status together; only the
            /// transmit count is returned.
            /// </summary>
            public uint GetTxBytesWaiting()
            {
                uint rxbytes = 0, txbytes = 0, eventStatus = 0;
                CheckResponse(Lib.FT_GetStatus(ftHandle, ref rxbytes, ref txbytes, ref eventStatus));
                return txbytes;
            }

            public void Reset()
            {
                CheckResponse(Lib.FT_ResetDevice(ftHandle));
            }

            /// <summary>
            /// The driver signals the given wait handle when any event in the mask occurs.
            /// </summary>
            public void SetEventNotification(uint eventmask, System.Threading.EventWaitHandle eventhandle)
            {
                CheckResponse(Lib.FT_SetEventNotification(ftHandle, eventmask, eventhandle.SafeWaitHandle));
            }

            /// <summary>
            /// Also used by the connection monitor as a liveness probe, since it throws once the
            /// handle stops working.
            /// </summary>
            public uint GetDriverVersion()
            {
                uint version = 0;
                CheckResponse(Lib.FT_GetDriverVersion(ftHandle, ref version));
                return version;
            }

            public uint GetModemStatus()
            {
                uint modemstate = 0;
                CheckResponse(Lib.FT_GetModemStatus(ftHandle, ref modemstate));
                return modemstate;
            }

            /// <summary>
            /// True while the port holds a handle; only Close and the finalizer set it back to
            /// zero.
            /// </summary>
            public bool IsOpen
            {
                get
                {
                    if (ftHandle == IntPtr.Zero) return false;
                    return true;
                }
            }

            public void SetBreakOn()
            {
                CheckResponse(Lib.FT_SetBreakOn(ftHandle));
            }

            public void SetBreakOff()
            {
                CheckResponse(Lib.FT_SetBreakOff(ftHandle));
            }
        
        }

        #region Public Static Methods

        /// <summary>
        /// Returns null when the driver cannot build its device list. An entry whose detail query
        /// fails stays null in the array, so callers must check each element.
        /// </summary>
        public static FTDIDeviceInfo[] GetDeviceList()
        {
            var lib = GetInstance();
            uint numdevs = 0;
            if (lib.FT_CreateDeviceInfoList(ref numdevs) != FTDIStatus.FT_OK)
                return null;
            var devices = new FTDIDeviceInfo[numdevs];

            // Buffers are reused for every device; the strings are cut at the first NUL, so any
            // bytes left over from an earlier device past that point are dropped.
            byte[] serialbuff = new byte[16];
            byte[] descbuff = new byte[64];
            uint flags = 0;
            for (uint i = 0; i < numdevs; i++)
            {
                FTDIDeviceInfo info = new FTDIDeviceInfo();
                // Type, ID, location and handle are written straight into the new info object
                // through ref arguments.
                if (lib.FT_GetDeviceInfoDetail(i, ref flags, ref info.Type, ref info.ID, ref info.LocId,
                    serialbuff, descbuff, ref info.ftHandle) == FTDIStatus.FT_OK)
                {
                    devices[i] = info;
                    info.Flags = (FTDIFlags)flags;
                    devices[i].SerialNumber = System.Text.Encoding.ASCII.GetString(serialbuff);
                    devices[i].Description = System.Text.Encoding.ASCII.GetString(descbuff);
                    // Trims each ASCII string at its NUL terminator.
                    devices[i].SerialNumber = devices[i].SerialNumber.Substring(0, devices[i].SerialNumber.IndexOf('\0'));
                    devices[i].Description = devices[i].Description.Substring(0, devices[i].Description.IndexOf('\0'));
                }
            }
            return devices;
        }

        /// <summary>
        /// Throws a typed exception for a failed status, and also throws DeviceNotOpenedException
        /// if the driver reports success but returns a zero handle.
        /// </summary>
        public static FTDIPort OpenByLocation(uint location)
        {
            var lib = GetInstance();
            var handle = IntPtr.Zero;
            CheckResponse(lib.FT_OpenExLoc(location, FT_OPEN_BY_LOCATION, ref handle));
            if (handle == IntPtr.Zero) throw new DeviceNotOpenedException();
            return new InternalFTDIPort(lib, handle);
        }

        /// <summary>
        /// Same flow as OpenByLocation, but the serial number is passed as a string with
        /// FT_OPEN_BY_SERIAL_NUMBER.
        /// </summary>
        public static FTDIPort OpenBySerialNumber(string serialnumber)
        {
            var lib = GetInstance();
            var handle = IntPtr.Zero;
            CheckResponse(lib.FT_OpenEx(serialnumber, FT_OPEN_BY_SERIAL_NUMBER, ref handle));
            if (handle == IntPtr.Zero) throw new DeviceNotOpenedException();
            return new InternalFTDIPort(lib, handle);
        }
        #endregion


    }
}
