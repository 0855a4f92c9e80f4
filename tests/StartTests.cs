/*
 * Starts the program in two ways: MainForm on its own STA thread as Program does, and the built
 * RalreLix.exe as a separate mono process in the test's output folder. The first test checks that
 * the window's server answers and logs each request. The second checks that, with nothing on port
 * 8002, the program starts its agent from that folder and completes an approval through it.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using Xunit;

namespace RalreLix.Tests
{
    /// <summary>
    /// The program's start: its window and, from its own folder, OneCAP's.
    /// </summary>
    public class StartTests
    {
        [Fact]
        public void windowListensAndLogsEachRequest()
        {
            MainForm form = null;
            ManualResetEvent shown = new ManualResetEvent(false);
            Thread ui = new Thread(() =>
            {
                form = new MainForm();
                form.Shown += (sender, e) => shown.Set();
                Application.Run(form);
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            // Waits up to 30 seconds for the window to show, by which time Load has started the
            // server.
            Assert.True(shown.WaitOne(30000));
            try
            {
                Assert.Equal("01", (string)Pos.get("callback=cb&X=1")["SUC"]);
                // The log box is the only control, and its text is read on the window's thread.
                string log = (string)form.Invoke(new Func<string>(() => form.Controls[0].Text));
                Assert.Contains("[POS Request] : /?callback=cb&X=1", log);
            }
            finally
            {
                // Closing raises FormClosing, which stops the server, so Application.Run returns
                // and Join can finish.
                form.Invoke(new Action(form.Close));
                ui.Join();
            }
        }

        [Fact]
        public void programStartsOneCapFromItsFolderWhenNothingAnswers()
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", "RalreLix.exe");
            info.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
            info.UseShellExecute = false;
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process program = Process.Start(info))
            {
                try
                {
                    // Polls up to 100 times, 200 ms apart, about 20 seconds in all, until the
                    // process answers HTTP.
                    for (int i = 0; !listening() && i < 100; i++)
                    {
                        Thread.Sleep(200);
                    }
                    JObject answer = Pos.call("D1^00^1100^00^^^^^^^^^A^^^^^^^^^;4518123412341234=2512");
                    Assert.Equal("00", (string)answer["SUC"]);
                    // 1100 with tax A goes out as B1000, and RQ07 carries the B value the agent
                    // sends back.
                    Assert.Equal("1000", (string)answer["RQ07"]);
                }
                finally
                {
                    program.Kill();
                    program.WaitForExit();
                    // Ends the agent the program started; pidwait blocks until it has exited, so
                    // port 8002 is free for later tests.
                    Process.Start("pkill", "-f VALVITRAOneCAP.exe").WaitForExit();
                    Process.Start("pidwait", "-f VALVITRAOneCAP.exe").WaitForExit();
                }
            }
        }

        private static bool listening()
        {
            try
            {
                // Any HTTP answer, even an error JSON, means the server listens; a WebException
                // means it does not yet.
                Pos.get("");
                return true;
            }
            catch (WebException)
            {
                return false;
            }
        }
    }
}
