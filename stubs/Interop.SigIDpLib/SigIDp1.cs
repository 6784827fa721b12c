// Stand-in for the interop declarations of the SigIDp1 ActiveX control's type library (outside
// code): only the members, with the signatures, that AxSigIDp.AxSigIDp1 calls. Declarations only;
// the control itself is not here.
namespace SigIDp
{
    public interface _SigIDp1
    {
        void SetDialogDelay(ref short milliseconds);
        bool ConnectQuery();
        short GetDialogDelay();
        short ValidateFingerprintString(ref string strFingerprint);
        short SetIdentificationFingerprint();
        short CloseIdentificationFingerprint();
        short IdentifyUser(ref string strFingerprint);
        short GetFingerprintFile(ref string strFile);
        string GetFingerprintString();
        short ValidateFingerprintFile(ref string strFile);
        short CreateBmp(ref string strFile);
        short CreateJpg(ref string strFile);
        short CreateLowResBmp(ref string strFile);
        short CreateLowResJpg(ref string strFile);
        short CreateTif(ref string strFile);
        short CreateLowResTif(ref string strFile);
        string GetBmpString();
        object GetBmpBufferBytesLowRes();
        object GetBmpBufferBytes();
        short SetBmpString(ref string strBmpString, ref string strFile);
        bool BitmapBufferWrite();
        bool BmpBufferClose();
        int BmpBufferSize();
        byte GetBmpBufferByte(ref int index);
        bool BitmapBufferWriteLowRes();
        bool BmpBufferCloseLowRes();
        int BmpBufferSizeLowRes();
        byte GetBitmapBufferByteLowRes(ref int byteIndex);
        object GetBmpBufferByteLowRes(ref int byteIndex);
        object BmpBufferWrite();
        object BmpBufferWriteLowRes();
        int GetBmpBufferSizeLowRes();
        void SetWindowPosMode(ref short mode);
        void SetWindowPos(ref short xpos, ref short ypos);
    }

    /// <summary>
    /// The control's event interface; AxSigIDp1EventMulticaster handles none of its events.
    /// </summary>
    public interface __SigIDp1
    {
    }
}
