/*
 * Parse-model codes stored in TransactionWeight and RunParams; INVALID means no model was chosen.
 */
namespace XMLmark {
    public class XmlModel {
	public const int INVALID = -1;
	public const int PullParser = 0;
	public const int DOM = 1;
    }
}
