/*
 * Sends one transaction to a new pull-parser or DOM benchmark object, chosen by parse method;
 * INVALID or any other value runs nothing.
 */
namespace XMLmark {
    public class RunXmlBench {
		public static void runTimeTest(RunParams r) {
		    switch(r.parseMethod) {
				case XmlModel.PullParser:
					BenchPullParser pullParser = new BenchPullParser();
					pullParser.runTimeTest(r);
					break;
				case XmlModel.DOM:
					BenchDOM dom = new BenchDOM();
					dom.runTimeTest(r);
					break;
				default: break;
		    }
		}
    }
}
