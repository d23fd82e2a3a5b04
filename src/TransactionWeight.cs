/*
 * Pairs a parse model with its weight; comparing by weight lets Array.Sort in RunInfo.Init put the
 * mix in ascending order before the weights are made cumulative.
 */
using System;
namespace XMLmark {
    public class TransactionWeight : IComparable {
	public float weight;
	public  String parseMethod;
	public  int parseType;
	
	public TransactionWeight(String inParseMethod, int inParseType, float inWeight) {
		parseMethod = inParseMethod;
		parseType = inParseType;
		weight = inWeight;
	}
	
	public int CompareTo(Object obj) {
	    if (obj is TransactionWeight) {
		TransactionWeight weightObj = (TransactionWeight) obj;
		return weight.CompareTo(weightObj.weight);
	    }
	    throw new ArgumentException("object is not a TransactionType");
	}
    }//endof class
}
