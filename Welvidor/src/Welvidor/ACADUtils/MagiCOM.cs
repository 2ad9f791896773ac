using MagiComSrv;
using Welvidor.Utils;
using System;
using System.Xml;

namespace Welvidor.ACADUtils
{
    /// <summary>
    /// Class that contains MagiCOM wrappers.
    /// </summary>
    public class MagiCOM
    {
        // The instance of MagiCAD COM API
        private IMagiCAD201104 mMc;

        // The instance of MagiCAD COM API for calling newer methods
        private IMagiCAD202107 mMc202107;

        // The flag indication whether calls should be tracked
        private bool mTrackCalls = false;

        // The flag indicating whether errors are logged
        private bool mLogErrors = true;

        // The flag indicating whether everything is logged
        private bool mLogEverything = false;

        // MagiCAD COM API call tracker string
        string mCallTrackerStr = string.Empty;

        /// <summary>
        /// The constructor
        /// </summary>
        public MagiCOM()
        {
            // If the COM lookup throws, mMc is set to null so IsLoaded reports false instead of
            // the constructor failing, while mMc202107 keeps its default of null.
            try
            {
                // The lock is static and shared by every instance, so construction never runs at
                // the same time as a call on another wrapper.
                lock (mLockObject)
                {
                    object obj = MagiCAD.Plugins.MagiCOM.MagiActiveObject.Get("MagiComSrv.MagiCAD");
                    // The same object is cast to both interface versions, and each cast yields
                    // null when that version is not implemented, so an older plugin gives a usable
                    // mMc with a null mMc202107.
                    mMc = obj as IMagiCAD201104;
                    mMc202107 = obj as IMagiCAD202107;
                }
            }
            catch { mMc = null; }

            // Only the base interface is checked here; the newer interface is checked per call in
            // GetDatasetStreamAsBase64. The check's exception is not passed on, so the constructor
            // does not fail while MagiCAD is not loaded.
            try { CheckLoaded(201104); } catch (Welvidor.Utils.ApplicationException) { }
        }

        /// <summary>
        /// Turns the call tracking on or off
        /// By default the call tracking is off.
        /// </summary>
        public bool TrackCalls
        {
            get
            {
                return mTrackCalls;
            }

            set
            {
                // Switching tracking off clears the stored call string, so GetLastCallString
                // returns empty until a call is tracked again.
                if (!value)
                    mCallTrackerStr = string.Empty; // If turning tracking off, clear call string
                mTrackCalls = value;
            }
        }

        /// <summary>
        /// Turns the MagiCOM logging on or off
        /// </summary>
        public bool LogErrors
        {
            get
            {
                return mLogErrors;
            }

            set
            {
                // LogErrors, TrackCalls and LogEverything each clear the call string when turned
                // off, even if another of the three flags is still on.
                if (!value)
                    mCallTrackerStr = string.Empty; // If turning tracking off, clear call string
                mLogErrors = value;
            }
        }

        /// <summary>
        /// Tells whether the MagiCAD COM API instance was created
        /// </summary>
        public bool McComInstanceCreated
        {
            get
            {
                // This checks only the base interface, so it can be true while
                // Is2022UR1OrNewerLoaded is false.
                if (mMc == null)
                    return false;
                else
                    return true;
            }
        }

        /// <summary>
        /// Turns the logging of all calls to or off
        /// </summary>
        public bool LogEverything
        {
            get
            {
                return mLogEverything;
            }

            set
            {
                if (!value)
                    mCallTrackerStr = string.Empty; // If turning tracking off, clear call string
                mLogEverything = value;
            }
        }

        /// <summary>
        /// To check whether MagiCAD was loaded or not
        /// </summary>
        public bool IsLoaded()
        {
            return (mMc != null);
        }

        /// <summary>
        /// Detects whether the MagiCAD 2022 UR1 or newer COM API is available.
        /// </summary>
        public bool Is2022UR1OrNewerLoaded()
        {
            return (mMc202107 != null);
        }

        /// <summary>
        /// The apiVersion argument picks which interface must be present: 201104 checks mMc and
        /// 202107 checks mMc202107. Any other value leaves loaded false. When the interface is
        /// missing, the not-loaded message is set and thrown.
        /// </summary>
        private void CheckLoaded(int apiVersion = 201104)
        {
            bool loaded = false;
            switch (apiVersion)
            {
                case 201104:
                    loaded = IsLoaded();
                    break;
                case 202107:
                    loaded = Is2022UR1OrNewerLoaded();
                    break;
            }

            if (!loaded)
            {
                // This overwrites the last call string, so GetLastCallString shows "MagiCAD is not
                // loaded" after a failed check.
                mCallTrackerStr = "MagiCAD is not loaded";
                throw new Welvidor.Utils.ApplicationException(mCallTrackerStr);
            }
        }
        /// <summary>
        /// Returns the last called function call as a string
        /// </summary>
        public string GetLastCallString()
        {
            return mCallTrackerStr;
        }

        /// <summary>
        /// Returns info about last error
        /// </summary>
        public string GetLastError()
        {
            // The lock is re-entrant for the same thread, which lets CheckCOMResult call this
            // while the caller already holds mLockObject.
            lock (mLockObject) // Makes this function thread safe
            {
                CheckLoaded();

                return mMc.getLastError();
            }
        }

        /// <summary>
        /// Returns the plugin version
        /// </summary>
        public int GetVersion()
        {
            lock (mLockObject) // Makes this function thread safe
            {
                CheckLoaded();

                // The version number goes through the same result check as the other calls, so
                // CheckCOMResult treats a negative value as an error.
                int err = mMc.getVersion();

                // Tracking calls
                if (mTrackCalls || mLogErrors || mLogEverything)
                    mCallTrackerStr = string.Format("int getVersion()");

                // Error handling must happen after call string generation, clear call string afterwards
                CheckCOMResult(err);

                // The raw value is returned here, unlike the other wrappers, which turn every
                // non-negative result into 0.
                return err;
            }
        }
        /// <summary>
        /// Gets a part attribute
        /// </summary>
        public int GetPartAtt(string PartHandle, string AttName, out string AttrValue)
        {
            // The out value is set before the lock so it is defined on every path out of the
            // method.
            AttrValue = "";

            lock (mLockObject) // Makes this function thread safe
            {
                CheckLoaded();

                // The call string is built after the COM call so that it can include the out value
                // that was returned.
                int err = mMc.getPartAtt(PartHandle, AttName, out AttrValue);

                // Tracking calls
                if (mTrackCalls || mLogErrors || mLogEverything)
                    mCallTrackerStr = string.Format("int getPartAtt ( '{0}', '{1}', out '{2}' )", PartHandle, AttName, AttrValue);

                // Error handling must happen after call string generation, clear call string afterwards
                CheckCOMResult(err);

                // Any non-negative result is turned into 0, so callers see 0 for success and the
                // original negative code for failure.
                return err >= 0 ? 0 : err;
            }
        }
        /// <summary>
        /// Sets a part attribute
        /// </summary>
        public int SetPartAtt(string PartHandle, string AttName, string AttrValue)
        {
            lock (mLockObject) // Makes this function thread safe
            {
                CheckLoaded();

                int err = mMc.setPartAtt(PartHandle, AttName, AttrValue);

                // Tracking calls
                if (mTrackCalls || mLogErrors || mLogEverything)
                    mCallTrackerStr = string.Format("int setPartAtt ( '{0}', '{1}', '{2}' )", PartHandle, AttName, AttrValue);

                // Error handling must happen after call string generation, clear call string afterwards
                CheckCOMResult(err);

                return err >= 0 ? 0 : err;
            }
        }
        /// <summary>
        /// Gets a part attribute point
        /// </summary>
        public int GetPartAttPoint(string PartHandle, string AttName, out double x, out double y, out double z)
        {
            // The out coordinates start at 0 so they are defined on every path out of the method.
            x = 0;
            y = 0;
            z = 0;

            lock (mLockObject) // Makes this function thread safe
            {
                CheckLoaded();

                int err = mMc.getPartAttPoint(PartHandle, AttName, out x, out y, out z);

                // Tracking calls
                if (mTrackCalls || mLogErrors || mLogEverything)
                    mCallTrackerStr = string.Format("int getPartAttPoint ( '{0}', '{1}', out {2}, out {3}, out {4} )",
                        PartHandle, AttName, x, y, z);

                // Error handling must happen after call string generation, clear call string afterwards
                CheckCOMResult(err);

                return err >= 0 ? 0 : err;
            }
        }
        /// <summary>
        /// Sets a part attribute point
        /// </summary>
        public int SetPartAttPoint(string PartHandle, string AttName, double x, double y, double z)
        {
            lock (mLockObject) // Makes this function thread safe
            {
                CheckLoaded();

                int err = mMc.setPartAttPoint(PartHandle, AttName, x, y, z);

                // Tracking calls
                if (mTrackCalls || mLogErrors || mLogEverything)
                    mCallTrackerStr = string.Format("int setPartAttPoint ( '{0}', '{1}', out {2}, out {3}, out {4} )",
                        PartHandle, AttName, x, y, z);

                // Error handling must happen after call string generation, clear call string afterwards
                CheckCOMResult(err);

                return err >= 0 ? 0 : err;
            }
        }
        /// <summary>
        /// This reads one part attribute as a double and follows the same pattern of lock, check,
        /// call, track and result check as GetPartAtt.
        /// </summary>
        public int GetPartAttDouble(string PartHandle, string AttName, out double AttrValue)
        {
            AttrValue = 0;

            lock (mLockObject) // Makes this function thread safe
            {
                CheckLoaded();

                int err = mMc.getPartAttDouble(PartHandle, AttName, out AttrValue);

                // Tracking calls
                if (mTrackCalls || mLogErrors || mLogEverything)
                    mCallTrackerStr = string.Format("int getPartAttDouble ( '{0}', '{1}', out '{2}' )", PartHandle, AttName, AttrValue);

                // Error handling must happen after call string generation, clear call string afterwards
                CheckCOMResult(err);

                return err >= 0 ? 0 : err;
            }
        }
        /// <summary>
        /// This writes one part attribute as a double; 0 means success and a negative value is the
        /// COM error code.
        /// </summary>
        public int SetPartAttDouble(string PartHandle, string AttName, double AttrValue)
        {
            lock (mLockObject) // Makes this function thread safe
            {
                CheckLoaded();

                int err = mMc.setPartAttDouble(PartHandle, AttName, AttrValue);

                // Tracking calls
                if (mTrackCalls || mLogErrors || mLogEverything)
                    mCallTrackerStr = string.Format("int setPartAttDouble ( '{0}', '{1}', out '{2}' )",
                        PartHandle, AttName, AttrValue);

                // Error handling must happen after call string generation, clear call string afterwards
                CheckCOMResult(err);

                return err >= 0 ? 0 : err;
            }
        }
        /// <summary>
        /// Creates a part
        /// </summary>
        public int CreatePart(string XmlParams, out string PartHandle)
        {
            PartHandle = "";

            lock (mLockObject) // Makes this function thread safe
            {
                CheckLoaded();

                // PartHandle receives the handle of the new part from the COM call; it stays empty
                // if the call does not set it.
                int err = mMc.createPart(XmlParams, out PartHandle);

                // Tracking calls
                if (mTrackCalls || mLogErrors || mLogEverything)
                    mCallTrackerStr = string.Format("int createPart ( '{0}', out '{1}' )", XmlParams, PartHandle);

                // Error handling must happen after call string generation, clear call string afterwards
                CheckCOMResult(err);

                return err >= 0 ? 0 : err;
            }
        }
        /// <summary>
        /// Selects a part
        /// </summary>
        public int SelectPart(string XmlParams, out string HandleList)
        {
            HandleList = "";

            lock (mLockObject) // Makes this function thread safe
            {
                CheckLoaded();

                // HandleList holds the handles returned by the selection in the form the COM call
                // gives them; it is passed through without parsing.
                int err = mMc.selectPart(XmlParams, out HandleList);

                // Tracking calls
                if (mTrackCalls || mLogErrors || mLogEverything)
                    mCallTrackerStr = string.Format("int selectPart ( '{0}', out '{1}' )", XmlParams, HandleList);

                // Error handling must happen after call string generation, clear call string afterwards
                CheckCOMResult(err);

                return err >= 0 ? 0 : err;
            }
        }
        /// <summary>
        /// This creates a connection stub from XML parameters and returns its handle the same way
        /// CreatePart does.
        /// </summary>
        public int CreateConnectionStub(string XmlParams, out string PartHandle)
        {
            PartHandle = "";

            lock (mLockObject) // Makes this function thread safe
            {
                CheckLoaded();

                int err = mMc.createConnectionStub(XmlParams, out PartHandle);

                // Tracking calls
                if (mTrackCalls || mLogErrors || mLogEverything)
                    mCallTrackerStr = string.Format("int createConnectionStub ( '{0}', out '{1}' )", XmlParams, PartHandle);

                // Error handling must happen after call string generation, clear call string afterwards
                CheckCOMResult(err);

                return err >= 0 ? 0 : err;
            }
        }

        /// <summary>
        /// The size is in bytes and is passed unchanged to the COM variable given by IVar.
        /// </summary>
        public int SetBinVariableSize(System.Int32 IVar, System.Int32 SizeInBytes)
        {
            lock (mLockObject) // Makes this function thread safe
            {
                CheckLoaded();

                int err = mMc.setBinVariableSize(IVar, SizeInBytes);

                // Tracking calls
                if (mTrackCalls || mLogErrors || mLogEverything)
                    mCallTrackerStr = string.Format("int setBinVariableSize ( {0}, {1} )", IVar, SizeInBytes);

                // Error handling must happen after call string generation, clear call string afterwards
                CheckCOMResult(err);

                return err >= 0 ? 0 : err;
            }
        }
        // Receives hexadecimal string.
        public int SetBinVariableData(System.Int32 IVar, System.Int32 OffsetInBytes, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string HexData)
        {
            // OffsetInBytes is a byte position, while HexData holds two characters for each byte.
            lock (mLockObject) // Makes this function thread safe
            {
                CheckLoaded();

                int err = mMc.setBinVariableData(IVar, OffsetInBytes, HexData);

                // Tracking calls
                if (mTrackCalls || mLogErrors || mLogEverything)
                    mCallTrackerStr = string.Format("int setBinVariableData ( {0}, {1}, '{2}...' )", IVar, OffsetInBytes, HexData.Substring(0, Math.Min(32, HexData.Length)));

                // Error handling must happen after call string generation, clear call string afterwards
                CheckCOMResult(err);

                return err >= 0 ? 0 : err;
            }
        }
        /// <summary>
        /// This frees the binary variable given by IVar.
        /// </summary>
        public int FreeBinVariable(System.Int32 IVar)
        {
            lock (mLockObject) // Makes this function thread safe
            {
                CheckLoaded();

                int err = mMc.freeBinVariable(IVar);

                // Tracking calls
                if (mTrackCalls || mLogErrors || mLogEverything)
                    mCallTrackerStr = string.Format("int freeBinVariable ( {0} )", IVar);

                // Error handling must happen after call string generation, clear call string afterwards
                CheckCOMResult(err);

                return err >= 0 ? 0 : err;
            }
        }
        // Receives xml string for params.
        public int ManageProductData([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] System.String XmlParams)
        {
            lock (mLockObject) // Makes this function thread safe
            {
                CheckLoaded();

                // The XML is passed through unchanged; this wrapper does not check its content.
                int err = mMc.manageProductData(XmlParams);

                // Tracking calls
                if (mTrackCalls || mLogErrors || mLogEverything)
                    mCallTrackerStr = string.Format("int manageProductData ( '{0}' )", XmlParams);

                // Error handling must happen after call string generation, clear call string afterwards
                CheckCOMResult(err);

                return err >= 0 ? 0 : err;
            }
        }
        public int ErasePart([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] System.String XmlParams)
        {
            lock (mLockObject) // Makes this function thread safe
            {
                CheckLoaded();

                int err = mMc.erasePart(XmlParams);

                // Tracking calls
                if (mTrackCalls || mLogErrors || mLogEverything)
                    mCallTrackerStr = string.Format("int erasePart ( '{0}' )", XmlParams);

                // Error handling must happen after call string generation, clear call string afterwards
                CheckCOMResult(err);

                return err >= 0 ? 0 : err;
            }
        }
        public int MovePart([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] System.String XmlParams)
        {
            lock (mLockObject) // Makes this function thread safe
            {
                CheckLoaded();

                int err = mMc.movePart(XmlParams);

                // Tracking calls
                if (mTrackCalls || mLogErrors || mLogEverything)
                    mCallTrackerStr = string.Format("int movePart ( '{0}' )", XmlParams);

                // Error handling must happen after call string generation, clear call string afterwards
                CheckCOMResult(err);

                return err >= 0 ? 0 : err;
            }
        }
        /// <summary>
        /// XMLResults starts empty and is replaced by whatever the COM call returns.
        /// </summary>
        public int ManageCalculationDatabase([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] System.String XmlParams, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] out System.String XMLResults)
        {
            XMLResults = "";

            lock (mLockObject) // Makes this function thread safe
            {
                CheckLoaded();

                int err = mMc.manageCalculationDatabase(XmlParams, out XMLResults);

                // Tracking calls
                if (mTrackCalls || mLogErrors || mLogEverything)
                    mCallTrackerStr = string.Format("int manageCalculationDatabase ( '{0}', out '{1}' )", XmlParams, XMLResults);

                // Error handling must happen after call string generation, clear call string afterwards
                CheckCOMResult(err);

                return err >= 0 ? 0 : err;
            }
        }
        /// <summary>
        /// This logs under the name 'SelectProduct', with a capital S, unlike the other call
        /// strings.
        /// </summary>
        public int SelectProduct([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] System.String XmlParams)
        {
            lock (mLockObject) // Makes this function thread safe
            {
                CheckLoaded();

                int err = mMc.selectProduct(XmlParams);

                // Tracking calls
                if (mTrackCalls || mLogErrors || mLogEverything)
                    mCallTrackerStr = string.Format("int SelectProduct ( '{0}' )", XmlParams);

                // Error handling must happen after call string generation, clear call string afterwards
                CheckCOMResult(err);

                return err >= 0 ? 0 : err;
            }
        }
        public int Calculate([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] System.String XmlParams)
        {
            lock (mLockObject) // Makes this function thread safe
            {
                CheckLoaded();

                int err = mMc.calculate(XmlParams);

                // Tracking calls
                if (mTrackCalls || mLogErrors || mLogEverything)
                    mCallTrackerStr = string.Format("int calculate ( '{0}' )", XmlParams);

                // Error handling must happen after call string generation, clear call string afterwards
                CheckCOMResult(err);

                return err >= 0 ? 0 : err;
            }
        }
        /// <summary>
        /// Checks the MagiCOM call result
        /// </summary>
        private void CheckCOMResult(int err)
        {
            // Convert last error message to be usable without calling API again
            string lastError = GetLastError();
            // Order matters here: callers set mCallTrackerStr before calling this method, so the
            // summary holds the call that has just run, its result code and the last error.
            string callSummary = mCallTrackerStr + " return " + err.ToString() + ". " + lastError;

            // err < 0 means that something bad happened
            if (err < 0 && mLogErrors)
            {
                // The message collects the text of every ErrorMsg element, one per line.
                string message = string.Empty;
                try
                {
                    // The last error is parsed as XML, and if parsing fails the exception is swallowed
                    // and the message stays empty.
                    XmlDocument errorXml = new XmlDocument();
                    errorXml.LoadXml(lastError);
                    XmlNodeList errorNodes = errorXml.GetElementsByTagName("ErrorMsg");
                    foreach (XmlNode errorNode in errorNodes)
                    {
                        if (message.Length > 0)
                            message += "\n";
                        message += errorNode.InnerText;
                    }
                }
                catch { }

                // If no ErrorMsg text was found, the full call summary is used as the message
                // instead.
                if (message == string.Empty)
                    message = callSummary;

                throw new MagiCOMException(message, err, lastError, mCallTrackerStr);
            }
        }
        
        /// <summary>
        /// Because the MagiCAD COM object isn't multi-thread-ready at all, we need to use this lock so multiple threads don't call
        /// the same object instance.
        /// </summary>
        private static object mLockObject = new object();

        /// <summary>
        /// Gets product dataset as QPD stream encoded in Base64.
        /// </summary>
        public int GetDatasetStreamAsBase64(out string datasetQpdStreamBase64)
        {
            // The lock is taken before the version check so the interface cannot change during the
            // call.
            lock (mLockObject) // Makes this function thread safe
            {
                // This call needs the 202107 interface, so the check is for that version and not
                // the base one.
                CheckLoaded(202107);

                // The out value comes straight from the COM call, and it is not assigned before
                // the lock the way other wrappers do.
                int err = mMc202107.getProductQpdStreamAsBase64(out datasetQpdStreamBase64);

                // Tracking calls
                if (mTrackCalls || mLogErrors || mLogEverything)
                    mCallTrackerStr = string.Format("int getProductQpdStreamAsBase64()");

                // Error handling must happen after call string generation, clear call string afterwards
                CheckCOMResult(err);

                return err >= 0 ? 0 : err;
            }
        }
    }
}
