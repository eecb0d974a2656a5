/*
 * Serializable data for a guided troubleshooting flow. A StepList holds StepClass steps. Each step
 * carries a description ID, a step number, its parts, values and tools, and ResultClass outcomes
 * that each name the step they lead to.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class StepClass
{
    public string DescriptionID;
    public int StepNum;

    public List<string> Parts = new List<string>();
    public List<string> ValuesGnumbers = new List<string>();
    public List<string> Tools = new List<string>();
    public List<ResultClass> Results = new List<ResultClass>();

    public StepClass(string ID)
    {
        DescriptionID = ID;
    }
}


[Serializable]
public class StepList
{
    public List<StepClass> StepsList = new List<StepClass>();
}


[Serializable]
public class ResultClass
{
    public string Result;
    /// <summary>
    /// Holds the target step as text, not as an int like StepClass.StepNum.
    /// </summary>
    public string StepNumber;

    public ResultClass(string result, string stepNumber)
    {
        Result = result;
        StepNumber = stepNumber;
    }
}
