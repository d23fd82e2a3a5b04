/*
 * End-to-end and unit tests for the XMLmark benchmark. Some tests start the built program with
 * `dotnet` in a fresh temporary directory, using a generated config. They then check its exit
 * code, its console text and the summary and CSV files it writes there. Other tests call
 * `RunXmlBench.runTimeTest` in-process on the sample invoice and inspect the serialized result.
 * The last test exercises the `Properties` INI reader.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;
using Xunit;

namespace XMLmark {
    public class XMLmarkTests {
        /// <summary>
        /// The sample invoice and its schema are read from a data folder beside the test assembly,
        /// so they must be copied into the build output.
        /// </summary>
        static readonly String Document = Path.Combine(AppContext.BaseDirectory, "data", "invoice.xml");
        static readonly String Schema = Path.Combine(AppContext.BaseDirectory, "data", "invoice.xsd");

        static String TempDir() {
            // A GUID in the name gives every call its own directory, so output files from separate
            // runs or tests never mix.
            String dir = Path.Combine(Path.GetTempPath(), "xmlmark-" + Guid.NewGuid());
            Directory.CreateDirectory(dir);
            return dir;
        }

        // A config with every key RunInfo.Init reads, its reports going into dir.
        static String WriteConfig(String dir, String doc, String docCount, String validation, String schema) {
            String path = Path.Combine(dir, "config.ini");
            // Validation, XMLDocCount and SchemaFile are parameters so tests can make them
            // invalid. OutputDir points at dir so all reports land where the test looks.
            File.WriteAllText(path, "[CONFIG]\nAgents=2\nPullParserUsage=50\nDOMUsage=50\nSelection=50\n" +
                "Validation=" + validation + "\nContentModification=20\nStructureModification=20\n" +
                "Serialization=50\nRampUp=1\nSteadyState=1\nRampDown=1\nXMLDocCount=" + docCount +
                "\nSchemaFile=" + schema + "\nOutputDir=" + dir + "\nOutputFilePrefix=XmlMark\nXML_FILE_1=" + doc + "\n");
            return path;
        }

        // Starts the built program as the README does, in dir.
        static (int code, String stdout, String stderr) Run(String dir, params String[] args) {
            ProcessStartInfo info = new ProcessStartInfo("dotnet") {
                WorkingDirectory = dir, RedirectStandardOutput = true, RedirectStandardError = true };
            info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "XMLmark.dll"));
            foreach (String arg in args) info.ArgumentList.Add(arg);
            using Process process = Process.Start(info);
            // stderr is drained asynchronously while stdout is read synchronously, so a full
            // buffer on either pipe cannot stall the child before it exits.
            var stderr = process.StandardError.ReadToEndAsync();
            String stdout = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return (process.ExitCode, stdout, stderr.Result);
        }

        /// <summary>
        /// Builds an in-process run over the sample invoice with validation on, 50% selection and
        /// 20% content and structure modification; only the model and serialization vary.
        /// </summary>
        static RunParams Params(int model, bool serialization) {
            RunParams r = new RunParams();
            r.parseMethod = model;
            r.input = File.ReadAllBytes(Document);
            r.schemaFile = Schema;
            r.validation = true;
            r.selectPercent = 50;
            r.contentModPercent = 20;
            r.structModPercent = 20;
            r.serialization = serialization;
            return r;
        }

        [Fact]
        public void BenchmarkRunWritesSummaryAndAppendsCsvRows() {
            String dir = TempDir();
            String config = WriteConfig(dir, Document, "1", "50", Schema);

            var run = Run(dir, config);
            Assert.Equal(0, run.code);
            // Takes the text between the label and the next newline, so a missing label makes the
            // index throw and fails the test.
            float throughput = Single.Parse(run.stdout.Split("Transactions per second = ")[1].Split('\n')[0]);
            Assert.True(throughput > 0, run.stdout + run.stderr);
            // Single requires exactly one file to match the summary pattern in this fresh
            // directory.
            String summary = File.ReadAllText(Directory.GetFiles(dir, "XmlMark_C#_2*").Single());
            Assert.Contains("Agents                = 2", summary);
            Assert.Contains("Throughput            = ", summary);

            // The second run in the same directory appends to the results file instead of
            // recreating it.
            Assert.Equal(0, Run(dir, config).code);
            String[] rows = File.ReadAllLines(Path.Combine(dir, "XmlMark_C#_Results.dat"));
            // One header line plus one row per run gives 3.
            Assert.Equal(3, rows.Length);
            Assert.StartsWith("NumAgents", rows[0]);
            // Each row echoes the config: agents as "02", then 50, 50, 50, 50, 20, 20, 50 in the
            // order the config lists the percentages.
            Assert.All(rows.Skip(1), row => Assert.StartsWith("02, 50, 50, 50, 50, 20, 20, 50, ", row));

            // A config without Agents runs with the default of one agent.
            dir = TempDir();
            config = WriteConfig(dir, Document, "1", "50", Schema);
            // Drops only the Agents line and leaves every other key in place.
            File.WriteAllLines(config, File.ReadAllLines(config).Where(line => !line.StartsWith("Agents=")));
            run = Run(dir, config);
            Assert.Equal(0, run.code);
            Assert.Contains("Agents                = 1", File.ReadAllText(Directory.GetFiles(dir, "XmlMark_C#_2*").Single()));
        }

        [Fact]
        public void NoArgumentPrintsUsage() {
            Assert.Contains("Usage: XMLmark <Config_File>", Run(TempDir()).stderr);
        }

        [Fact]
        public void ConfigErrorsExitWithMinusOne() {
            String dir = TempDir();
            var run = Run(dir, WriteConfig(dir, Document, "0", "50", Schema));
            // 255 is how an exit code of -1 reads once truncated to a byte, as on Unix-like
            // systems.
            Assert.Equal(255, run.code);
            Assert.Contains("XMLDocCount is invalid", run.stdout);

            // An empty SchemaFile is rejected even though the document count is valid.
            run = Run(dir, WriteConfig(dir, Document, "1", "50", ""));
            Assert.Equal(255, run.code);
            Assert.Contains("SchemaFile is invalid", run.stdout);
        }

        [Fact]
        public void InvalidDocumentEndsRunWithItsPosition() {
            String dir = TempDir();
            String doc = Path.Combine(dir, "bad.xml");
            // Replacing the price with non-numeric text makes the document fail validation.
            // Validation at 100 makes sure a validating pass runs.
            File.WriteAllText(doc, File.ReadAllText(Document).Replace(">11.50<", ">abc<"));
            var run = Run(dir, WriteConfig(dir, doc, "1", "100", Schema));
            // 253 is -3 truncated to a byte the same way.
            Assert.Equal(253, run.code);
            Assert.Contains("Position in file: (10,", run.stderr);
        }

        [Fact]
        public void TreeModelSelectsRepricesAndRestructuresLineItems() {
            RunParams r = Params(XmlModel.DOM, true);
            RunXmlBench.runTimeTest(r);

            XmlDocument doc = new XmlDocument();
            doc.Load(new MemoryStream(r.output.ToArray()));
            XmlNodeList items = doc.DocumentElement.SelectNodes("LineItem");
            // Range(3, 10) yields 3 through 12, so ten items remain and the first two are gone.
            Assert.Equal(Enumerable.Range(3, 10), items.Cast<XmlNode>().Select(i => Int32.Parse(i["LineItemNumber"].InnerText)));
            for (int n = 3; n <= 10; n++) {
                // For example, item n=3 must keep "13.50", so the first eight prices are
                // untouched.
                Assert.Equal((10 + n) + ".50", items[n - 3]["GrossUnitPriceAmount"].InnerText);
            }
            // The last two items must be priced at 11.50 raised by 10%, that is 12.65, compared to
            // four decimal places.
            Assert.Equal(11.5 * 1.10, Double.Parse(items[8]["GrossUnitPriceAmount"].InnerText), 4);
            Assert.Equal(11.5 * 1.10, Double.Parse(items[9]["GrossUnitPriceAmount"].InnerText), 4);

            r = Params(XmlModel.DOM, false);
            RunXmlBench.runTimeTest(r);
            // With serialization off, nothing is written to output.
            Assert.Equal(0, r.output.Length);
        }

        [Fact]
        public void PullParserValidatesAndSelectsAllPrices() {
            RunParams r = Params(XmlModel.PullParser, false);
            r.selectPercent = 100;
            // Passes only if validation and selection over every price finish without throwing.
            RunXmlBench.runTimeTest(r);
        }

        [Fact]
        public void PropertiesWritesAndReadsIniFile() {
            Properties prop = new Properties(Path.Combine(TempDir(), "new.ini"));
            prop.PutValue("CONFIG", "Agents", "1");
            prop.PutValue("CONFIG", "Agents", " 4 ");
            prop.PutValue("OTHER", "Key", "value");

            // Section and key lookups ignore case. The later PutValue replaces the earlier one,
            // and its surrounding spaces are trimmed.
            Assert.Equal("4", prop.GetValue("config", "AGENTS"));
            Assert.Equal("value", prop.GetValue("OTHER", "Key"));
            // A key that is absent reads as an empty string, not null.
            Assert.Equal("", prop.GetValue("CONFIG", "Missing"));
        }
    }
}
