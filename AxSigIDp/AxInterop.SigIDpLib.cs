/*
 * Hosts a COM ActiveX fingerprint control inside a Windows Forms form and exposes its methods as
 * ordinary .NET calls. Every public method passes its call and arguments straight to the COM
 * interface held in `ocx` and returns the control's result unchanged. That field is filled only
 * when the base AxHost calls `AttachInterfaces`, so any method called before then, or after
 * attachment failed, throws `InvalidActiveXStateException`. `CreateSink` then connects an
 * `AxSigIDp1EventMulticaster` to the control's event interface, and `DetachSink` disconnects it
 * through the stored cookie.
 */
namespace AxSigIDp
{
    /// <summary>
    /// The class id here names the COM class that AxHost instantiates, and it matches the GUID
    /// string given to the base constructor. `DesignTimeVisible(true)` lets the control appear in
    /// the forms designer toolbox.
    /// </summary>
    [System.Windows.Forms.AxHost.ClsidAttribute("{9012363a-66f2-49a0-b4ca-04782547bab0}")]
    [System.ComponentModel.DesignTimeVisibleAttribute(true)]
    public class AxSigIDp1 : System.Windows.Forms.AxHost
    {
        /// <summary>
        /// Typed COM interface to the live control. It is null until `AttachInterfaces` succeeds,
        /// and every wrapper method tests it before calling through.
        /// </summary>
        private SigIDp._SigIDp1 ocx;

        /// <summary>
        /// Sink object registered with the control's connection point. It is created in
        /// `CreateSink` and kept here so it stays referenced while connected.
        /// </summary>
        private AxSigIDp1EventMulticaster eventMulticaster;

        /// <summary>
        /// Handle for the event connection made in `CreateSink`. `DetachSink` needs it to
        /// disconnect, and it stays null if the connection was never made.
        /// </summary>
        private System.Windows.Forms.AxHost.ConnectionPointCookie cookie;

        /// <summary>
        /// Passes the class id, without braces, to AxHost, which uses it to create the ActiveX
        /// instance once the control's handle is created.
        /// </summary>
        public AxSigIDp1() : 
                base("9012363a-66f2-49a0-b4ca-04782547bab0")
        {
        }

        /// <summary>
        /// The value is passed by reference into COM, so the control may write a new value back
        /// into the caller's variable. The other `ref` parameters in this class work the same way.
        /// </summary>
        public virtual void SetDialogDelay(ref short milliseconds)
        {
            // Guard shared by every wrapper: with no attached interface, it throws
            // `InvalidActiveXStateException` carrying this method's name and `MethodInvoke`,
            // rather than letting a null dereference surface.
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("SetDialogDelay", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            ocx.SetDialogDelay(ref milliseconds);
        }

        /// <summary>
        /// Returns the control's boolean as is; no conversion or caching happens on the .NET side.
        /// </summary>
        public virtual bool ConnectQuery()
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("ConnectQuery", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            bool retVal = this.ocx.ConnectQuery();
            return retVal;
        }

        /// <summary>
        /// Reads the delay back from the control on each call, so the result reflects whatever
        /// `SetDialogDelay` or the control itself last stored.
        /// </summary>
        public virtual short GetDialogDelay()
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("GetDialogDelay", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            short retVal = this.ocx.GetDialogDelay();
            return retVal;
        }

        /// <summary>
        /// The short return value is the control's own status code, which is not interpreted here;
        /// callers must check it themselves. Most methods below return codes the same way.
        /// </summary>
        public virtual short ValidateFingerprintString(ref string strFingerprint)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("ValidateFingerprintString", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            short retVal = this.ocx.ValidateFingerprintString(ref strFingerprint);
            return retVal;
        }

        public virtual short SetIdentificationFingerprint()
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("SetIdentificationFingerprint", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            short retVal = this.ocx.SetIdentificationFingerprint();
            return retVal;
        }

        public virtual short CloseIdentificationFingerprint()
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("CloseIdentificationFingerprint", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            short retVal = this.ocx.CloseIdentificationFingerprint();
            return retVal;
        }

        public virtual short IdentifyUser(ref string strFingerprint)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("IdentifyUser", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            short retVal = this.ocx.IdentifyUser(ref strFingerprint);
            return retVal;
        }

        public virtual short GetFingerprintFile(ref string strFile)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("GetFingerprintFile", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            short retVal = this.ocx.GetFingerprintFile(ref strFile);
            return retVal;
        }

        /// <summary>
        /// Returns the COM string directly, so the caller receives whatever the control produced,
        /// including null or empty.
        /// </summary>
        public virtual string GetFingerprintString()
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("GetFingerprintString", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            string retVal = this.ocx.GetFingerprintString();
            return retVal;
        }

        public virtual short ValidateFingerprintFile(ref string strFile)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("ValidateFingerprintFile", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            short retVal = this.ocx.ValidateFingerprintFile(ref strFile);
            return retVal;
        }

        public virtual short CreateBmp(ref string strFile)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("CreateBmp", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            short retVal = this.ocx.CreateBmp(ref strFile);
            return retVal;
        }

        public virtual short CreateJpg(ref string strFile)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("CreateJpg", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            short retVal = this.ocx.CreateJpg(ref strFile);
            return retVal;
        }

        public virtual short CreateLowResBmp(ref string strFile)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("CreateLowResBmp", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            short retVal = this.ocx.CreateLowResBmp(ref strFile);
            return retVal;
        }

        public virtual short CreateLowResJpg(ref string strFile)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("CreateLowResJpg", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            short retVal = this.ocx.CreateLowResJpg(ref strFile);
            return retVal;
        }

        public virtual short CreateTif(ref string strFile)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("CreateTif", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            short retVal = this.ocx.CreateTif(ref strFile);
            return retVal;
        }

        public virtual short CreateLowResTif(ref string strFile)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("CreateLowResTif", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            short retVal = this.ocx.CreateLowResTif(ref strFile);
            return retVal;
        }

        public virtual string GetBmpString()
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("GetBmpString", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            string retVal = this.ocx.GetBmpString();
            return retVal;
        }

        /// <summary>
        /// COM returns this as a variant, which arrives as a plain object; the caller must cast it
        /// to the actual buffer type before use.
        /// </summary>
        public virtual object GetBmpBufferBytesLowRes()
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("GetBmpBufferBytesLowRes", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            object retVal = this.ocx.GetBmpBufferBytesLowRes();
            return retVal;
        }

        public virtual object GetBmpBufferBytes()
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("GetBmpBufferBytes", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            object retVal = this.ocx.GetBmpBufferBytes();
            return retVal;
        }

        /// <summary>
        /// Both strings go by reference in the order bitmap string, then file, matching the COM
        /// signature; swapping them would pass the wrong data to the control.
        /// </summary>
        public virtual short SetBmpString(ref string strBmpString, ref string strFile)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("SetBmpString", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            short retVal = this.ocx.SetBmpString(ref strBmpString, ref strFile);
            return retVal;
        }

        public virtual bool BitmapBufferWrite()
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("BitmapBufferWrite", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            bool retVal = this.ocx.BitmapBufferWrite();
            return retVal;
        }

        public virtual bool BmpBufferClose()
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("BmpBufferClose", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            bool retVal = this.ocx.BmpBufferClose();
            return retVal;
        }

        public virtual int BmpBufferSize()
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("BmpBufferSize", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            int retVal = this.ocx.BmpBufferSize();
            return retVal;
        }

        /// <summary>
        /// Fetches a single byte per COM call at the given index. Reading a large buffer this way
        /// costs one cross-boundary call per byte, and the index is passed by reference.
        /// </summary>
        public virtual byte GetBmpBufferByte(ref int index)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("GetBmpBufferByte", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            byte retVal = this.ocx.GetBmpBufferByte(ref index);
            return retVal;
        }

        public virtual bool BitmapBufferWriteLowRes()
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("BitmapBufferWriteLowRes", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            bool retVal = this.ocx.BitmapBufferWriteLowRes();
            return retVal;
        }

        public virtual bool BmpBufferCloseLowRes()
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("BmpBufferCloseLowRes", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            bool retVal = this.ocx.BmpBufferCloseLowRes();
            return retVal;
        }

        public virtual int BmpBufferSizeLowRes()
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("BmpBufferSizeLowRes", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            int retVal = this.ocx.BmpBufferSizeLowRes();
            return retVal;
        }

        /// <summary>
        /// This returns a typed byte, while `GetBmpBufferByteLowRes` below takes the same index but
        /// returns a variant object. The two are distinct COM methods and are wrapped separately.
        /// </summary>
        public virtual byte GetBitmapBufferByteLowRes(ref int byteIndex)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("GetBitmapBufferByteLowRes", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            byte retVal = this.ocx.GetBitmapBufferByteLowRes(ref byteIndex);
            return retVal;
        }

        public virtual object GetBmpBufferByteLowRes(ref int byteIndex)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("GetBmpBufferByteLowRes", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            object retVal = this.ocx.GetBmpBufferByteLowRes(ref byteIndex);
            return retVal;
        }

        /// <summary>
        /// Unlike `BitmapBufferWrite`, which returns a bool, this COM method returns a variant, so
        /// callers get an object.
        /// </summary>
        public virtual object BmpBufferWrite()
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("BmpBufferWrite", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            object retVal = this.ocx.BmpBufferWrite();
            return retVal;
        }

        public virtual object BmpBufferWriteLowRes()
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("BmpBufferWriteLowRes", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            object retVal = this.ocx.BmpBufferWriteLowRes();
            return retVal;
        }

        public virtual int GetBmpBufferSizeLowRes()
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("GetBmpBufferSizeLowRes", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            int retVal = this.ocx.GetBmpBufferSizeLowRes();
            return retVal;
        }

        /// <summary>
        /// Returns nothing; any failure inside the control surfaces only as a COM exception.
        /// </summary>
        public virtual void SetWindowPosMode(ref short mode)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("SetWindowPosMode", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            ocx.SetWindowPosMode(ref mode);
        }

        /// <summary>
        /// Both coordinates are short and go by reference, x first and then y.
        /// </summary>
        public virtual void SetWindowPos(ref short xpos, ref short ypos)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("SetWindowPos", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            ocx.SetWindowPos(ref xpos, ref ypos);
        }

        /// <summary>
        /// AxHost calls this to hook up events. It uses `this.ocx`, so it depends on
        /// `AttachInterfaces` having run first.
        /// </summary>
        protected override void CreateSink()
        {
            // Any exception, including one from a control that lacks the event interface, is
            // swallowed. The control keeps working for method calls but raises no events, and
            // `cookie` stays null.
            try
            {
                this.eventMulticaster = new AxSigIDp1EventMulticaster(this);
                // The cookie advises the COM object's connection point for the `__SigIDp1`
                // interface, with the multicaster as the sink receiving callbacks.
                this.cookie = new System.Windows.Forms.AxHost.ConnectionPointCookie(this.ocx, this.eventMulticaster, typeof(SigIDp.__SigIDp1));
            }
            catch (System.Exception)
            {
            }
        }

        protected override void DetachSink()
        {
            // If `CreateSink` failed, `cookie` is null and this call throws. The empty catch
            // absorbs that, so detaching never breaks disposal of the host.
            try
            {
                this.cookie.Disconnect();
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// AxHost calls this once the ActiveX instance exists. Casting `GetOcx()` to the typed
        /// interface is what enables all the wrapper methods.
        /// </summary>
        protected override void AttachInterfaces()
        {
            // A failed cast is swallowed and leaves `ocx` null, so the failure shows up later as
            // `InvalidActiveXStateException` from whichever method is called first.
            try
            {
                this.ocx = ((SigIDp._SigIDp1)(this.GetOcx()));
            }
            catch (System.Exception)
            {
            }
        }
    }

    /// <summary>
    /// `ClassInterfaceType.None` keeps COM from generating a class interface, so the object is seen
    /// only through the `__SigIDp1` interface it implements.
    /// </summary>
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public class AxSigIDp1EventMulticaster : SigIDp.__SigIDp1
    {
        /// <summary>
        /// Back reference to the hosting control, passed in by `CreateSink` so callbacks can reach
        /// the wrapper that owns this sink.
        /// </summary>
        private AxSigIDp1 parent;

        public AxSigIDp1EventMulticaster(AxSigIDp1 parent)
        {
            this.parent = parent;
        }
    }
}
