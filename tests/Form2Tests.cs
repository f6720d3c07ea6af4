/*
 * Drives Form2 through reflection and its static helpers, covering the missing-file message on
 * Start, the mapping from an ECY's first line to a file type and then to a Burn class, and a run
 * that stops on a bad file. Start puts the path into the private text box and then calls the
 * private click handler directly. A timer closes whatever message box the handler opens and reads
 * its text, so the call can return.
 */
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace Burn.Tests
{
    /// <summary>
    /// Form2's choice of FileType and Burn class, and a file it cannot send.
    /// </summary>
    public class Form2Tests
    {
        /// <summary>
        /// Presses Start with Path in the ECY File field; returns the text of the message box that
        /// opens, which it closes (under Mono the text is its field msgbox_text).
        /// </summary>
        static string Start(Form2 Form, string Path)
        {
            // Both the private text box field and the private click handler need NonPublic plus
            // Instance to be found by reflection.
            const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
            // Stays null if no other form opens before the handler returns.
            string Shown = null;
            ((TextBox)typeof(Form2).GetField("FileTextBox", Private).GetValue(Form)).Text = Path;
            // StartButton_Click only returns once its message box has closed. A Forms timer ticks
            // through the message loop that the box itself runs, so the timer is what closes the
            // box.
            Timer Closer = new Timer { Interval = 100 };
            Closer.Tick += (sender, e) =>
            {
                // ToArray takes a copy before any Close, because closing a form removes it from
                // OpenForms while that collection is being walked.
                foreach (Form Open in Application.OpenForms.Cast<Form>().Where(Open => Open != Form).ToArray())
                {
                    // If more than one other form is open, the last one read sets the result.
                    Shown = (string)Open.GetType().GetField("msgbox_text", Private).GetValue(Open);
                    Open.Close();
                }
            };
            Closer.Start();
            typeof(Form2).GetMethod("StartButton_Click", Private).Invoke(Form, new object[] { null, System.EventArgs.Empty });
            // Disposing stops the timer, so it cannot close forms that a later call or test opens.
            Closer.Dispose();
            return Shown;
        }

        [Fact]
        public void StartWithoutAFileSaysFileNotFoundAndStaysOpen()
        {
            Form2 Form = new Form2();
            Form.Show();
            Assert.Equal("File not found!", Start(Form, ""));
            // An empty path and a path to a file that does not exist give the same message.
            Assert.Equal("File not found!", Start(Form, System.IO.Path.Combine(HexFiles.Folder, "Missing.ecy")));
            // The form is still visible after both messages.
            Assert.True(Form.Visible);
            Form.Close();
        }

        static string FileType(string Data)
        {
            // GetCode pulls the code out of the file text, and GetFileType turns that code into a
            // type name, or "" if nothing fits.
            return Form2.GetFileType(Form2.GetCode(Data));
        }

        [Fact]
        public void CodeChoosesFileTypeAndClass()
        {
            // For example, GR3A and GRFF both become GRab, GS50 becomes GSab but GS51 gives "",
            // and AS0X drops to AS0.
            Assert.Equal("AS01", FileType("~AS01_V1.2\r\n~0x1234\r\n"));
            Assert.Equal("LD0N", FileType("~LD0N\r\n"));
            Assert.Equal("GRab", FileType("~GR3A\r\n"));
            Assert.Equal("GRab", FileType("~GRFF\r\n"));
            Assert.Equal("GSab", FileType("~GS50\r\n"));
            Assert.Equal("", FileType("~GS51\r\n"));
            Assert.Equal("AS0", FileType("~AS0X\r\n"));
            Assert.Equal("ASN", FileType("~ASN1\r\n"));
            Assert.Equal("ASN9", FileType("~ASN9\r\n"));
            Assert.Equal("MS6", FileType("~MS6A\r\n"));
            Assert.Equal("LD1", FileType("~LD1Z\r\n"));
            Assert.Equal("", FileType("~XY12\r\n"));
            Assert.Equal("", FileType(":10900000000102030405060708090A0B0C0D0E0F68\r\n"));
            Assert.Equal("", FileType("~AB"));

            // NewBurn takes the type name from GetFileType, not the raw code. This is why GR3A
            // gives null below while GRab gives a class.
            Assert.IsType<Burn_AS01_AS0_AS1>(Form2.NewBurn("AS0"));
            Assert.IsType<Burn_AS00_MSA0_MSA1>(Form2.NewBurn("MSA1"));
            Assert.IsType<Burn_ATS5>(Form2.NewBurn("ATSK"));
            Assert.IsType<Burn_ATS1_ATS2_ATS6>(Form2.NewBurn("ATSJ"));
            Assert.IsType<Burn_GR00_To_GRFF>(Form2.NewBurn("GRab"));
            Assert.IsType<Burn_MS6X>(Form2.NewBurn("MS6"));
            Assert.IsType<Burn_LD1>(Form2.NewBurn("LD1"));
            Assert.Null(Form2.NewBurn("GR3A"));
            // NotSame shows that each call builds a new Burn object.
            Assert.NotSame(Form2.NewBurn("LD0N"), Form2.NewBurn("LD0N"));
        }

        [Fact]
        public void FileThatIsNotEcyEndsFailedWithNothingSent()
        {
            // The third line is not a record, so the job is expected to fail and stop with Step
            // still 0.
            Burn Job = Flash.Run("USB", "", "~GR3A\r\n~0x1234\r\nnot a record\r\n");
            Assert.True(Job.GetFail);
            Assert.True(Job.GetStop);
            Assert.Equal(0, Job.Step);
        }
    }
}
