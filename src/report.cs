/*
 * Turns the finished run into output: it computes throughput, writes a timestamped summary file,
 * then appends one CSV row to a shared results file.
 */
using System;
using System.Xml.XPath;
using System.IO;
using System.Runtime.InteropServices;


namespace XMLmark {
        public class Report {
        public Report() {
        }
        public void Generate() {
            
            String path = null;
            
            try {
            RunInfo.ComputeResults();

	
            String dateStr = Util.GetFormatedCurrentDate(Util.DATEFORMAT);
            // With OutputDir "out" and prefix "XmlMark_", the path is out, the separator,
            // "XmlMark__C#_" and a yyyyMMdd_HHmmss stamp.
            path=RunInfo.OutputDir + Path.DirectorySeparatorChar+RunInfo.OutputFilePrefix+"_C#_"+dateStr;
        FileStream freport = new FileStream(path,FileMode.Create);
        StreamWriter wreport = new StreamWriter(freport);
	    RunInfo.Print(wreport);
        wreport.Close();
	            
            Console.WriteLine ("Output can be found at <{0}>", path);
            
	   path=RunInfo.OutputDir + Path.DirectorySeparatorChar + "XmlMark_C#_Results.dat";

        FileInfo rawReport= new FileInfo(path);
        bool headerRequired=false;
        // The header row is written only when the results file is new, so repeated runs add their
        // rows under a single header.
        if(!rawReport.Exists) {
            headerRequired = true;
        }
        freport = new FileStream(path,FileMode.Append);
        wreport = new StreamWriter(freport);
	    RunInfo.PrintRawData(wreport, headerRequired);
        wreport.Close();
              
            } catch (Exception e) {
            // Any failure is printed together with whichever path was being written at the time,
            // and the run still ends normally.
            Console.WriteLine ("Exception in Report.Generate for file {0} is {1}", path, e);
            }
        }//endof method
    }//endof class
}
