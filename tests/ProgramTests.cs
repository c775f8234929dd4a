/*
 * Each Fact launches uapman.exe as a separate process, once or several times, and checks what the
 * user would see: the exit code, the standard output and the files left in that run's pictures
 * folder. Start prepares every run the same way. It makes a fresh temporary working directory and
 * pictures folder, and passes the user name and folder through environment variables. It reads all
 * output and waits for exit before listing the pictures. No run shares a directory with another,
 * so a file left by one run cannot affect a later one.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Xunit;

namespace LorveRix.uapman.Tests
{
    // Runs the built uapman.exe under mono as a user runs it, against the stand-ins that
    // stubs/start builds and starts, with the sample users of stubs/ad.
    public class ProgramTests
    {
        /// <summary>
        /// AppContext.BaseDirectory ends in a separator, so four ".." steps climb from
        /// root/tests/bin/&lt;configuration&gt;/&lt;framework&gt;/ back to root.
        /// </summary>
        private static readonly string Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));
        /// <summary>
        /// The name of the base directory's parent, such as Debug, so the tests run the uapman.exe
        /// built in the same configuration.
        /// </summary>
        private static readonly string Configuration = new DirectoryInfo(AppContext.BaseDirectory).Parent.Name;
        private static readonly string Exe = Path.Combine(Root, "src/bin", Configuration, "net48/uapman.exe");
        private static readonly string Stubs = Path.Combine(Root, "stubs/bin");

        private sealed class Run
        {
            public int ExitCode;
            public string Output;
            public string[] Pictures;
        }

        // Runs the program as the user in a fresh working directory and pictures folder, with
        // defaultBmp (when given) as its default.bmp, and under a 2.6 kernel when kernel26 is set.
        private static Run Start(string user, string[] args, byte[] defaultBmp = null, bool kernel26 = false)
        {
            string work = Directory.CreateTempSubdirectory("uapman").FullName;
            string pictures = Directory.CreateDirectory(Path.Combine(work, "pictures")).FullName;
            if (defaultBmp != null) File.WriteAllBytes(Path.Combine(work, "default.bmp"), defaultBmp);

            // With kernel26 the command becomes "setarch --uname-2.6 mono uapman.exe ...", so the
            // program sees a 2.6 kernel release from uname.
            var info = new ProcessStartInfo(kernel26 ? "setarch" : "mono") { WorkingDirectory = work, RedirectStandardOutput = true };
            if (kernel26) { info.ArgumentList.Add("--uname-2.6"); info.ArgumentList.Add("mono"); }
            info.ArgumentList.Add(Exe);
            foreach (string arg in args) info.ArgumentList.Add(arg);
            info.Environment["MONO_PATH"] = Stubs;
            info.Environment["LD_LIBRARY_PATH"] = Stubs;
            info.Environment["USER"] = user;
            info.Environment["USER_ACCOUNT_PICTURES"] = pictures;
            using (Process process = Process.Start(info))
            {
                // Output is read to the end before WaitForExit, because a child that fills the
                // pipe buffer would block and the wait would never return.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                // The pictures folder is listed only after exit, so it holds whatever the program
                // finally wrote.
                return new Run { ExitCode = process.ExitCode, Output = output, Pictures = Directory.GetFiles(pictures) };
            }
        }

        [Fact]
        public void PhotoJobStoresThePhotoAsBmp()
        {
            Run run = Start("alice", new[] { "-v" });

            Assert.Equal(0, run.ExitCode);
            Assert.Contains("Result: 0", run.Output);
            string picture = Assert.Single(run.Pictures);
            Assert.EndsWith("+alice.bmp", picture);
            byte[] bmp = File.ReadAllBytes(picture);
            Assert.Equal("BM", Encoding.ASCII.GetString(bmp, 0, 2));
            // stubs/ad/alice.jpg is 40 x 30 pixels.
            Assert.Equal(40, BitConverter.ToInt32(bmp, 18));
            Assert.Equal(30, BitConverter.ToInt32(bmp, 22));
        }

        [Fact]
        public void DefaultJobStoresDefaultBmpOnlyWhenItExists()
        {
            byte[] placeholder = File.ReadAllBytes(Path.Combine(Root, "src/default.bmp"));
            Run run = Start("bob", new[] { "-d" }, placeholder);
            // Assert.Single also fails if the program wrote more than one file; the stored bytes
            // must equal default.bmp exactly.
            Assert.Equal(placeholder, File.ReadAllBytes(Assert.Single(run.Pictures)));

            // This run gets a new working directory and no defaultBmp, so default.bmp is absent.
            run = Start("bob", new[] { "-d", "-v" });
            Assert.Contains("Default picture not found. Exiting.", run.Output);
            Assert.Empty(run.Pictures);
        }

        [Fact]
        public void SwitchesAreCaseSensitiveAndTakeEachPrefix()
        {
            // Uppercase -V is not taken as verbose, so a successful run prints nothing at all.
            Assert.Equal("", Start("alice", new[] { "-V" }).Output);
            Assert.Contains("Result: 0", Start("alice", new[] { "/:v" }).Output);
        }

        [Fact]
        public void ErrorsExitWithTwo()
        {
            Run carol = Start("carol", new string[0]);
            Assert.Equal(2, carol.ExitCode);
            // Without -v the failure is silent: exit code 2 and empty output.
            Assert.Equal("", carol.Output);
            // An escaped * matches no user; unescaped, it would find alice.
            Assert.Equal(2, Start("*", new string[0]).ExitCode);
            Assert.Equal(2, Start("dave", new string[0]).ExitCode);
        }

        [Fact]
        public void OldKernelExitsWithOne()
        {
            Run run = Start("alice", new string[0], kernel26: true);

            Assert.Equal(1, run.ExitCode);
            Assert.Contains("OS Version is below Major Version 6. Exiting.", run.Output);
        }
    }
}
