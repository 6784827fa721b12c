/*
 * Declares the members that COM clients reach on the SigIDp control through IDispatch, looked up
 * by name at run time, and typeof(_SigIDp).GUID is the interface ID that RulesTests hands to
 * IObjectSafety.
 */
using System.Runtime.InteropServices;

namespace SigIDpActiveX
{
    /// <summary>
    /// The COM interface of the SigIDp control: the methods of its "com exposed methods" region.
    /// </summary>
    [ComVisible(true)]
    [Guid("A9CD18A1-4F4D-4193-8BC9-BA56858D24C3")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _SigIDp
    {
        string GetFingerprintString();
        int GetFingerprintFile(string sFilePath);
        /// <summary>
        /// These take values and return int, whereas _SigIDp1 takes ref parameters and returns
        /// short.
        /// </summary>
        int ValidateFingerprintString(string stringfp);
        int ValidateFingerprintFile(string sFilePath);
        int CreateBmp(string sFilePath);
        int CreateJpg(string sFilePath);
        int CreateTif(string sFilePath);
        int CreateLowResBmp(string sFilePath);
        int CreateLowResJpg(string sFilePath);
        int CreateLowResTif(string sFilePath);
        string GetBmpString();
        int SetBmpString(string fpstring, string sFilePath);
        /// <summary>
        /// Declared as object, so COM marshals the result as a VARIANT.
        /// </summary>
        object GetBmpBufferBytes();
        object GetBmpBufferBytesLowRes();
        int IdentifyUser(string stringfingerprint);
        int SetIdentificationFingerprint();
        /// <summary>
        /// By default, bool crosses COM as VARIANT_BOOL.
        /// </summary>
        bool ConnectQuery();
        int SetDialogDelay(int delaymilliseconds);
        int GetDialogDelay();
        int CloseidentificationFingerprint();
        bool BitmapBufferWrite();
        bool BitmapBufferWriteLowRes();
        bool BmpBufferClose();
        bool BmpBufferCloseLowRes();
        int BmpBufferSize();
        int BmpBufferSizeLowRes();
        byte GetBmpBufferByte(int index);
        byte GetBmpBufferByteLowRes(int index);
        void SetWindowPosMode(int mode);
        void SetWindowPos(int winPosX, int winPosY);
        string GetVerificationFingerprintString();
    }
}
