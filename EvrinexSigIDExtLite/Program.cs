using System;
using System.Windows.Forms;

namespace Evrinex.SigIDExtLite
{
    static class Program
    {
        /// <summary>
        /// Started by the browser: reads one request, answers it through FingerPrintCaptureForm and
        /// leaves once the form's Shown handler has written the answer.
        /// </summary>
        [STAThread]
        static void Main()
        {
            FingerPrintCaptureForm form = new FingerPrintCaptureForm();
            form.SetFingerPrintCaptureForm(form);
            form._message = Support.readInputMessage();
            try
            {
                form.SetSigIDpObj(CreateSigIDp());
            }
            catch (Exception)
            {
                AxSigIDp.AxSigIDp1 axSigIDp1 = new AxSigIDp.AxSigIDp1();
                // Created on its own, not on the form: the Shown handler closes (and disposes) the form before the control is used.
                axSigIDp1.CreateControl();
                form.SetSigIDpObj(axSigIDp1);
                form.SetUsingSigIDp1FingerPrintCapMethod(true);
            }
            form.Shown += form.FingerPrintCapture_Shown;
            form.Shown += (sender, e) => Application.ExitThread();
            form.Show();
            Application.Run();
        }

        /// <summary>
        /// Kept apart from Main so that a missing SigIDp or reader library fails here, inside its
        /// try.
        /// </summary>
        static object CreateSigIDp()
        {
            return new SigIDpActiveX.SigIDp();
        }
    }
}
