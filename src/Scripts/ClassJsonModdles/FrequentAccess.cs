/*
 * Serializable holder for a sorting mode, a list of error codes and a list of integer frequencies.
 */
using System;
using System.Collections.Generic;

[Serializable]

public class FrequentAccess
{
    public int SortingMode;
    public List<string> ErrorNum = new List<string>();
    public List<int> Frequent   = new List<int>();
}
