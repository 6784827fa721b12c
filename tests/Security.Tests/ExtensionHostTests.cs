using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The extension host started as the browser starts it: one framed request on stdin, one
    /// framed answer on stdout.
    /// </summary>
    public class ExtensionHostTests
    {
        static JObject Run(object request, string finger)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "EvrinexSigIDExtLite.exe");
            var start = new ProcessStartInfo("mono", "\"" + exe + "\"")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            // A null finger becomes an empty value, which Reader.FingerFile treats like an unset
            // variable, so no reader is attached.
            start.EnvironmentVariables[Fingers.Variable] = finger ?? "";
            using (Process host = Process.Start(start))
            {
                byte[] json = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(request));
                Stream stdin = host.StandardInput.BaseStream;
                stdin.Write(BitConverter.GetBytes(json.Length), 0, 4);
                stdin.Write(json, 0, json.Length);
                // The host reads only one framed message, and closing marks the end of its input.
                stdin.Close();

                MemoryStream answer = new MemoryStream();
                // Stdout is read to its end before WaitForExit, so a full output pipe cannot stall
                // the host while the test waits on it.
                host.StandardOutput.BaseStream.CopyTo(answer);
                Assert.True(host.WaitForExit(60000));
                byte[] bytes = answer.ToArray();
                int length = BitConverter.ToInt32(bytes, 0);
                // The prefix must equal the rest of the output, so exactly one answer was written;
                // a 50-byte body gives 54 bytes in all.
                Assert.Equal(bytes.Length - 4, length);
                return JObject.Parse(Encoding.UTF8.GetString(bytes, 4, length));
            }
        }

        static Bitmap Png(JObject answer)
        {
            // For bitmap answers, outputString holds the image as base 64, and Bitmap decodes
            // whatever format the bytes hold.
            return new Bitmap(new MemoryStream(Convert.FromBase64String((string)answer["outputString"])));
        }

        [Fact]
        public void RegistrationAnswersTheTemplate()
        {
            // Flat(110) gives every grid cell the mean 110, so the template is 64 features of 110,
            // the hex "6e" repeated 64 times.
            JObject answer = Run(new { requestType = 1, winPositionMode = 1, xPos = "left", yPos = "top" }, Fingers.Flat(110));
            Assert.True((bool)answer["status"]);
            Assert.Equal("Fingerprint registration successful.", (string)answer["message"]);
            Assert.Equal(Fingers.Hex(110, 64), (string)answer["outputString"]);
        }

        [Fact]
        public void ValidationMatchesTheEnrolledTemplate()
        {
            // The rings make the cells differ from one another, so this match depends on the same
            // image scanning to the same features both times.
            string finger = Fingers.Rings(45, 55, 9);
            string template = (string)Run(new { requestType = 1 }, finger)["outputString"];
            JObject answer = Run(new { requestType = 2, enrollTemplateData = template }, finger);
            Assert.True((bool)answer["status"]);
            Assert.Equal("Fingerprint validation successful. ", (string)answer["message"]);
        }

        [Fact]
        public void ValidationOfAnotherFingerFailsAfterTheRetryLimit()
        {
            // This template is grey 30 in every cell against a scan of 200. Each of the 64
            // features then differs by 170, giving a score of 10880 * 0x7fffffff / 16320, two
            // thirds of the maximum.
            string template = Fingers.Hex(30, 64);
            var watch = Stopwatch.StartNew();
            JObject answer = Run(new { requestType = 2, enrollTemplateData = template, validateRetryLimit = 1 }, Fingers.Flat(200));
            long oneTry = watch.ElapsedMilliseconds;
            Assert.False((bool)answer["status"]);
            Assert.Equal("Fingerprint validation failed.", (string)answer["message"]);

            // Each try keeps the Verify dialog up for the default delay of 1000 ms after its scan.
            watch.Restart();
            answer = Run(new { requestType = 2, enrollTemplateData = template, validateRetryLimit = 3 }, Fingers.Flat(200));
            Assert.Equal("Fingerprint validation failed.", (string)answer["message"]);
            // Three tries must last at least 3000 ms and the single try less, which shows that
            // validateRetryLimit sets the number of tries.
            Assert.True(watch.ElapsedMilliseconds >= 3000, watch.ElapsedMilliseconds + " ms for three tries");
            Assert.True(oneTry < 3000, oneTry + " ms for one try");

            // A template that is not hex fails with the same message and status as a mismatch.
            answer = Run(new { requestType = 2, enrollTemplateData = "not hex" }, Fingers.Flat(200));
            Assert.False((bool)answer["status"]);
            Assert.Equal("Fingerprint validation failed.", (string)answer["message"]);
        }

        [Fact]
        public void BitmapRequestsAnswerThePngOfTheScan()
        {
            string finger = Fingers.Flat(140);
            JObject answer = Run(new { requestType = 3 }, finger);
            Assert.Equal("Bitmap capture successful.", (string)answer["message"]);
            using (Bitmap png = Png(answer))
            {
                // The finger is drawn 96 by 104 and comes back 125 by 125, and (62, 62) is the
                // middle of the result.
                Assert.Equal(new Size(125, 125), png.Size);
                Assert.Equal(Color.FromArgb(140, 140, 140).ToArgb(), png.GetPixel(62, 62).ToArgb());
            }

            answer = Run(new { requestType = 4 }, finger);
            Assert.Equal("Low resolution Bitmap capture successful.", (string)answer["message"]);
            using (Bitmap png = Png(answer))
            {
                Assert.Equal(new Size(125, 125), png.Size);
                // Only the red channel is compared here, unlike the whole ARGB value compared
                // above.
                Assert.Equal(140, png.GetPixel(62, 62).R);
            }
        }

        [Fact]
        public void NoReaderAnswersThatTheDeviceCouldNotBeInitialized()
        {
            // With no reader attached, the answer reports failure before any scan.
            JObject answer = Run(new { requestType = 1 }, null);
            Assert.False((bool)answer["status"]);
            Assert.Equal("Fingerprint device could not be initialized.", (string)answer["message"]);
        }
    }
}
