/*
 * These tests run ScriptBuddy end to end. Each test builds a fresh temporary folder of source
 * files, starts the built ScriptBuddy.dll there through dotnet with chosen switches, and checks
 * the script file it writes and the text it prints. Folder writes the sources, Run starts the
 * program and requires a clean exit, InOrder checks that fragments appear in sequence, and Read
 * loads a written file. The shared Names, Install and Update arrays supply fixture files, and the
 * last test calls ParsedArgs.Create directly.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace ScriptBuddy.Tests
{
    public class ScriptWriterTests
    {
        // Makes a temporary folder of sources; each pair is a path below it and that file's text.
        static string Folder(params string[] files)
        {
            // The "N" format gives 32 hex digits with no dashes, so each call gets its own
            // directory and tests never see each other's files.
            string dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "sb_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // Entries are taken in pairs, so an odd count makes files[i + 1] throw
            // IndexOutOfRangeException.
            for (int i = 0; i < files.Length; i += 2)
            {
                string path = System.IO.Path.Combine(dir, files[i]);
                // Subfolders such as SchemaPatch must exist before writing; CreateDirectory does
                // nothing when the folder is already there.
                Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
                File.WriteAllText(path, files[i + 1]);
            }
            return dir;
        }

        // Starts ScriptBuddy.dll in the folder the way a user does, with standard input closed, and returns what it printed.
        static string Run(string dir, params string[] args)
        {
            ProcessStartInfo info = new ProcessStartInfo("dotnet");
            info.ArgumentList.Add(System.IO.Path.Combine(AppContext.BaseDirectory, "ScriptBuddy.dll"));
            foreach (string arg in args)
                info.ArgumentList.Add(arg);
            info.WorkingDirectory = dir;
            info.RedirectStandardInput = true;
            info.RedirectStandardOutput = true;
            using (Process process = Process.Start(info))
            {
                // With input closed, a final read of a line from the program returns at once
                // instead of waiting for a keypress.
                process.StandardInput.Close();
                // Output is read to the end before waiting, so a full output pipe cannot leave
                // both processes blocked.
                string output = process.StandardOutput.ReadToEnd();
                // The test fails if the program has not exited within 60 seconds.
                Assert.True(process.WaitForExit(60000));
                Assert.Equal(0, process.ExitCode);
                // Every run ends with this prompt, including the help and error cases.
                Assert.Contains("(enter to end)", output);
                return output;
            }
        }

        /// <summary>
        /// Each search starts just past the previous match, so the parts must appear in the given
        /// order without overlapping; ordinal comparison keeps the match exact.
        /// </summary>
        static void InOrder(string text, params string[] parts)
        {
            int at = 0;
            foreach (string part in parts)
            {
                int found = text.IndexOf(part, at, StringComparison.Ordinal);
                Assert.True(found >= 0, string.Format("'{0}' not found in order in:\n{1}", part, text));
                at = found + part.Length;
            }
        }

        static string Read(string dir, string name)
        {
            return File.ReadAllText(System.IO.Path.Combine(dir, name));
        }

        /// <summary>
        /// This is the install order that the schema test expects to see in the output.
        /// </summary>
        static readonly string[] Names = { "InstallCommon", "InstallMembership", "InstallRoles", "InstallProfile", "cs_Schema", "cs_Default" };

        /// <summary>
        /// Each name becomes a path and text pair for Folder, for example
        /// "Install/InstallCommon.sql" with the text "-- InstallCommon".
        /// </summary>
        static readonly string[] Install = Names.SelectMany(name => new[] { "Install/" + name + ".sql", "-- " + name }).ToArray();

        /// <summary>
        /// One patch, one view and one stored procedure, each with distinct text so its position
        /// can be traced.
        /// </summary>
        static readonly string[] Update = {
            "SchemaPatch/p1.sql", "-- patch one", "Views/v1.PRC", "-- view one", "Sprocs/s1.PRC", "-- sproc one" };

        /// <summary>
        /// No arguments, /help and /? must each print the help text.
        /// </summary>
        [Theory]
        [InlineData()]
        [InlineData("/help")]
        [InlineData("/?")]
        public void HelpListsTheParameters(params string[] args)
        {
            string output = Run(Folder(), args);
            Assert.Contains("The following parameters can be used:", output);
            Assert.Contains("/update -- Scripts out patches, views, and stored procedures", output);
        }

        [Theory]
        [InlineData("/patches", "SchemaPatch/p1.sql", "Patch", "patches", "Patches")]
        [InlineData("/views", "Views/p1.PRC", "View", "views", "Views")]
        [InlineData("/sprocs", "Sprocs/p1.PRC", "Sproc", "stored procedures", "Sprocs")]
        public void EachPartIsScriptedUnderItsHeaderToTheDatedFile(string option, string source, string type, string plural, string part)
        {
            // The source is named p1 in every case, so the header line and the Print line name p1.
            string dir = Folder(source, "-- body of p1");
            string output = Run(dir, option);
            DateTime now = DateTime.Now;
            // Month and day have no leading zeros, so month 3 and day 2 give "_3_2".
            string file = string.Format("cs_dbScript_{0}_{1}_{2}_{3}.sql", part, now.Year, now.Month, now.Day);
            InOrder(Read(dir, file), string.Format("* {0}: p1", type), "Print 'Creating...p1'", "-- body of p1");
            Assert.Contains(string.Format("1 {0} where scripted out", plural), output);
        }

        [Fact]
        public void UpdateScriptsPatchesViewsAndSprocsWithoutTheSchema()
        {
            string dir = Folder(Install.Concat(Update).ToArray());
            // The Install files are present but must be skipped; only the three update files are
            // counted.
            string output = Run(dir, "/update", "/file:out.sql");
            string script = Read(dir, "out.sql");
            InOrder(script, "* Patch: p1", "-- patch one", "* View: v1", "-- view one", "* Sproc: s1", "-- sproc one");
            Assert.DoesNotContain("InstallCommon", script);
            Assert.Contains("Finished scripting 3 files", output);
        }

        [Fact]
        public void SchemaScriptsTheInstallFilesInOrder()
        {
            string dir = Folder(Install);
            Run(dir, "/schema", "/file:out.sql");
            InOrder(Read(dir, "out.sql"), Names.SelectMany(name => new[] {
                "* File: " + name, string.Format("Print 'Installing...{0}'", name), "-- " + name }).ToArray());
        }

        [Fact]
        public void AllWithIcScriptsEverythingThenTheCommunityWhichIcAloneDoesNot()
        {
            string dir = Folder(Install.Concat(Update).ToArray());
            // The six install files plus the three update files give 9.
            string output = Run(dir, "/all", "/ic", "/file:all.sql");
            InOrder(Read(dir, "all.sql"),
                "* File: InstallCommon", "* File: cs_Default", "* Patch: p1", "* View: v1", "* Sproc: s1",
                "exec cs_system_CreateCommunity 'localhost/cs'");
            Assert.Contains("Finished scripting 9 files", output);

            // /ic alone adds no community call; the call is tied to /all.
            Run(dir, "/update", "/ic", "/file:update.sql");
            Assert.DoesNotContain("cs_system_CreateCommunity", Read(dir, "update.sql"));
        }

        [Fact]
        public void IncludeWritesThatFileAtTheEnd()
        {
            string dir = Folder(Update.Concat(new[] { "extra.sql", "-- the extra text" }).ToArray());
            Run(dir, "/patches", "/include:extra.sql", "/file:out.sql");
            string script = Read(dir, "out.sql");
            // The included file is headed by its name without the extension, after the patch.
            InOrder(script, "* Patch: p1", "* File: extra");
            Assert.EndsWith("-- the extra text", script);
        }

        [Fact]
        public void PatchesAreScriptedByName()
        {
            // The files are written out of name order, so the output order shows that the program
            // sorts them.
            string dir = Folder("SchemaPatch/p3.sql", "-- third", "SchemaPatch/p1.sql", "-- first", "SchemaPatch/p2.sql", "-- second");
            Run(dir, "/patches", "/file:out.sql");
            InOrder(Read(dir, "out.sql"), "* Patch: p1", "* Patch: p2", "* Patch: p3");
        }

        [Fact]
        public void MissingFolderPrintsTheExceptionAndStillEnds()
        {
            // The empty folder has no SchemaPatch directory; Run still requires exit code 0 and
            // the closing prompt.
            string output = Run(Folder(), "/patches");
            Assert.Contains("The file could not be created because of the following exception", output);
            Assert.Contains("DirectoryNotFoundException", output);
        }

        [Fact]
        public void CreateAppliesTheOptionRules()
        {
            ParsedArgs all = ParsedArgs.Create(new[] { "/all" });
            Assert.True(all.Schema && all.Update && all.Patches && all.Views && all.Sprocs);

            // The unknown /bogus switch is ignored, and /update turns on the three update parts
            // but not the schema.
            ParsedArgs update = ParsedArgs.Create(new[] { "/update", "/bogus" });
            Assert.True(update.Patches && update.Views && update.Sprocs);
            Assert.False(update.Schema || update.All || update.Help);

            // The text after the colon becomes the value.
            ParsedArgs named = ParsedArgs.Create(new[] { "/file:out.sql", "/include:extra.sql" });
            Assert.Equal("out.sql", named.File);
            Assert.Equal("extra.sql", named.Include);

            Assert.True(ParsedArgs.Create(new[] { "/?" }).Help);
        }
    }
}
