/*
 * Runs one benchmark pass: loads INI settings into the shared RunInfo statics, runs the agent
 * threads until every one has finished, then writes the report from the counts they left.
 */
using System;
using System.Xml.XPath;
using System.IO;
using System.Xml.Schema;

namespace XMLmark {
    class Driver {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args) {
            // One or two arguments are accepted, but only the first, the INI path, is used.
            if (args.Length <1 || args.Length >2) {
                help();
                return;
	    }
            
            Console.WriteLine("XMLMark started with INI File <{0}>", args[0]);
            Properties confProp = new Properties(args[0]);
            
	    RunInfo.Default();
	    RunInfo.Init(confProp);

	    AgentController manager = new AgentController();
        manager.LaunchAgents();
        Report rep = new Report();
        rep.Generate();
        }

        static void help() {
            Console.Error.WriteLine("Usage: XMLmark <Config_File>");
        }
    }
}
