/*
 * Builds one SQL script by concatenating .sql and .PRC files found under the current working
 * directory, driven by the switches in ParsedArgs. Main writes a header and then, in a fixed
 * order, the schema files, patches, views, stored procedures, an optional community-creation line
 * and an optional included file. StreamFile and WriteDetails write a banner per file and share the
 * static counter that Main reports at the end. Any exception is caught and printed, and the
 * console waits for enter before exiting.
 */
using System;
using System.IO;

namespace ScriptBuddy
{
	class ScriptWriter
	{
        /// <summary>
        /// Incremented once per file copied by StreamFile or WriteDetails and printed once after
        /// the script is closed. It lives for the whole process.
        /// </summary>
        private static int counter = 0;

        [STAThread]
		static void Main(string[] args)
		{
            try
            {
                ScriptBuddy.ParsedArgs parsed = null;
                // Running with no arguments shows the help text instead of writing a script.
                if (args == null || args.Length == 0)
                {
                    parsed = new ParsedArgs();
                    parsed.Help = true;
                }
                else
                {
                    parsed = ParsedArgs.Create(args);
                }
                if (parsed.Help)
                {
                    Console.WriteLine("ScriptBuddy is a command line tool for creating and updating the Community Server database");
                    Console.WriteLine("The following parameters can be used:");
                    Console.WriteLine("/all -- Scripts out schema, patches, views, and stored procedures");
                    Console.WriteLine("/update -- Scripts out patches, views, and stored procedures");
                    Console.WriteLine("/patches -- Scripts patches");
                    Console.WriteLine("/sprocs -- Scripts stored procedures");
                    Console.WriteLine("/views -- Scripts views");
                    Console.WriteLine("/ic -- When /all is included it will script out a community at localhost/cs");
                    Console.WriteLine("/include -- Writes the contents of the specified file to the end of the script. This file must be local to ScriptBuddy.exe");
                    Console.WriteLine("");
                    Console.WriteLine("Order of paramters does not matter. Will also following order: Schema, Patches, Views, Stored Procedures");
                    Console.WriteLine("");
                    Console.WriteLine("The version of this tool is compatible with CS 2.1 (Johnny)");

                }
                else
                {

                    // Every input and output path is resolved against the process's current
                    // directory, not the executable's folder.
                    string rootPath = System.Environment.CurrentDirectory;
                    string file = parsed.File;
                    // The default name lists the enabled sections followed by the unpadded date.
                    // For /all this gives cs_dbScript_Schema_Patches_Views_Sprocs_ followed by
                    // year_month_day.sql, with month 3 written as 3.
                    if (file == null)
                    {
                        DateTime now = DateTime.Now;
                        file = string.Format("cs_dbScript{3}{4}{5}{6}_{0}_{1}_{2}.sql",
                              now.Year, now.Month, now.Day, (parsed.Schema) ? "_Schema" : string.Empty, (parsed.Patches) ? "_Patches" : string.Empty, (parsed.Views) ? "_Views" : string.Empty, (parsed.Sprocs) ? "_Sprocs" : string.Empty);
                    }
                    string fullPath = System.IO.Path.Combine(rootPath, file);
                    
                    // The false argument overwrites any existing file of the same name instead of
                    // appending.
                    using (StreamWriter fs = new StreamWriter(fullPath, false))
                    {
                        fs.WriteLine();
                        fs.WriteLine("/***********************************************");
                        fs.WriteLine("* {0}", "Generated at " + DateTime.Now.ToString());
                        fs.WriteLine("***********************************************/");
                        fs.WriteLine();
                        // The schema files are written in this fixed order. If one is missing,
                        // OpenRead throws, the catch below reports it, and the output keeps
                        // whatever was already written.
                        if (parsed.Schema)
                        {
                            StreamFile(System.IO.Path.Combine(rootPath, @"Install/InstallCommon.sql"), fs);
                            StreamFile(System.IO.Path.Combine(rootPath, @"Install/InstallMembership.sql"), fs);
                            StreamFile(System.IO.Path.Combine(rootPath, @"Install/InstallRoles.sql"), fs);
                            StreamFile(System.IO.Path.Combine(rootPath, @"Install/InstallProfile.sql"), fs);
                            StreamFile(System.IO.Path.Combine(rootPath, @"Install/cs_Schema.sql"), fs);
                            StreamFile(System.IO.Path.Combine(rootPath, @"Install/cs_Default.sql"), fs);
                        }
                        if (parsed.Patches)
                        {
                            // Patches are taken from *.sql and views and procedures from *.PRC.
                            // GetFiles throws if the folder does not exist.
                            string[] files = System.IO.Directory.GetFiles(System.IO.Path.Combine(rootPath, "SchemaPatch"), "*.sql");
                            WriteDetails(files, fs, "Patch");
                            Console.WriteLine();
                            if (files != null && files.Length > 0)
                            {
                                Console.WriteLine("{0} patches where scripted out", files.Length);
                            }
                        }
                        if (parsed.Views)
                        {
                            string[] files = System.IO.Directory.GetFiles(System.IO.Path.Combine(rootPath,  "Views"), "*.PRC");
                            WriteDetails(files, fs, "View");
                            Console.WriteLine();
                            if (files != null && files.Length > 0)
                            {
                                Console.WriteLine("{0} views where scripted out", files.Length);
                            }
                        }
                        if (parsed.Sprocs)
                        {
                            string[] files = System.IO.Directory.GetFiles(System.IO.Path.Combine(rootPath,  "Sprocs"), "*.PRC");
                            WriteDetails(files, fs, "Sproc");
                            Console.WriteLine();
                            if (files != null && files.Length > 0)
                            {
                                Console.WriteLine("{0} stored procedures where scripted out", files.Length);
                            }
                        }
                        // Schema is true only through /all, so /ic has an effect only together
                        // with /all.
                        if (parsed.Schema && parsed.IncludeCommuntity)
                        {
                             fs.WriteLine();
                            fs.WriteLine("/***********************************************");
                            fs.WriteLine("The following line will script out a new community.");
                            fs.WriteLine("***********************************************/");
                            fs.WriteLine("exec cs_system_CreateCommunity 'localhost/cs', 'dev', 'notset@localhost.com', 'admin', 'pa$$word', 0, 1");
                        }
                        // The included file is appended last, after every generated section, and
                        // is also resolved against the current directory.
                        if(parsed.Include != null)
                        {
                            StreamFile(System.IO.Path.Combine(rootPath, parsed.Include), fs);
                        }
                    }

                    Console.WriteLine("Finished scripting {0} files", counter);
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine("The file could not be created because of the following exception");
                Console.WriteLine(ex);
            }
            // Reached on every path, including help and errors, so the window stays open until
            // enter is pressed.
            Console.WriteLine();
            Console.WriteLine("(enter to end)");
            Console.ReadLine();
            
		}

        /// <summary>
        /// Writes a banner holding the file name without its extension and the file's creation
        /// time, then a Print line, then the raw contents. The contents may lack a final newline;
        /// the next banner starts with WriteLine, which ends that line.
        /// </summary>
        static void StreamFile(string path, StreamWriter sw)
        {
            counter++;
            FileInfo fInfo = new FileInfo(path);
            string fileName = System.IO.Path.GetFileNameWithoutExtension(path);
            sw.WriteLine();
            sw.WriteLine("/***********************************************");
            sw.WriteLine("* {0}", "File: " + fileName);
            sw.WriteLine("* {0}", "File Date: " + fInfo.CreationTime.ToString());

            sw.WriteLine("***********************************************/");
            sw.WriteLine("Print 'Installing...{0}'", fileName);
            sw.WriteLine();
            using (StreamReader reader = new StreamReader(fInfo.OpenRead()))
            {
                sw.Write(reader.ReadToEnd());
            }
        }

        /// <summary>
        /// Sorts the caller's array in place with the default string comparison, so files within a
        /// folder are emitted in name order. An empty array writes nothing, and each added file is
        /// also echoed to the console.
        /// </summary>
        static void WriteDetails(string[] files, StreamWriter sw, string typeOfFile)
        {
            Array.Sort(files);
            foreach (string file in files)
            {
                counter++;
                FileInfo fInfo = new FileInfo(file);
                string fileName = System.IO.Path.GetFileNameWithoutExtension(file);
                sw.WriteLine();
                sw.WriteLine("/***********************************************");
                sw.WriteLine("* {0}: {1}", typeOfFile, fileName);
                sw.WriteLine("* {0}", "File Date: " + fInfo.CreationTime.ToString());

                sw.WriteLine("***********************************************/");
                sw.WriteLine("Print 'Creating...{0}'", fileName);
                sw.WriteLine();
                Console.WriteLine("Added: {0}", fileName);
                using (StreamReader reader = new StreamReader(fInfo.OpenRead())) 
                {
                    sw.Write(reader.ReadToEnd());
                }
            }
        }

	}
}
