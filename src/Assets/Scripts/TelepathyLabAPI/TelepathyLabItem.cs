/*
 * Holds one record's string fields and its problem details, and builds a list of words to
 * highlight. Initialize copies all of its arguments into the public fields. GetHighlightKeywords
 * reads Prefix, SerialNumber, SalesModel and the details' Codes and Parts, then appends the shared
 * Searchwords array.
 */
using System.Collections.Generic;
using UnityEngine;

public class TelepathyLabItem : MonoBehaviour
{
    public string TicketNumber;
    public string DealerName;
    public string SerialNumber;
    public string TicketStatus;
    public string Date;
    public string Prefix;
    public string SalesModel;
    public string FamilyName;
    public ProblemDetails Details;

    public TicketUI ticketUI;

    public void Initialize(string ticketNumber, string dealerName, string serialNumber, string ticketStatus, ProblemDetails details, string date, string salesModel, string prefix, string familyName)
    {
        TicketNumber = ticketNumber;
        DealerName = dealerName;
        SerialNumber = serialNumber;
        TicketStatus = ticketStatus;
        Details = details;
        Date = date;
        Prefix = prefix;
        SalesModel = salesModel;
        FamilyName = familyName;
    }

    /// <summary>
    /// The constructor stores the given list references in place of the default empty lists.
    /// Keywords is not a constructor parameter, so it keeps its empty list.
    /// </summary>
    public class ProblemDetails
    {
        public string Problem;
        public string Reason_for_call;
        public string Solution;
        public string Title;
        public string Inquiry;
        public string RootCause;
        public List<string> Resolution = new List<string>();
        public List<string> Keywords = new List<string>();
        public List<string> Codes = new List<string>();
        public List<string> Parts = new List<string>();
        public List<Note> Notes = new List<Note>();

        public ProblemDetails(string title, string problem, string reason_for_call, List<string> resolution, string solution, List<string> codes, List<string> parts, string inquiry, string rootCause, List<Note> notes)
        {
            Title = title;
            Problem = problem;
            Reason_for_call = reason_for_call;
            Resolution = resolution;
            Solution = solution;
            Codes = codes;
            Parts = parts;
            Inquiry = inquiry;
            RootCause = rootCause;
            Notes = notes;
        }
    }

    public class Note
    {
        public string NoteDesc;
        public string Date;

        public Note(string note, string date)
        {
            NoteDesc = note;
            Date = date;
        }
    }


    /// <summary>
    /// Builds the list in a fixed order: Prefix, SerialNumber and SalesModel, then every code,
    /// every part and every search word. For example, 2 codes, 1 part and 3 search words give 9
    /// entries. Duplicates and null strings are added as they are. Details must be set first, since
    /// its Codes and Parts are read.
    /// </summary>
    public List<string> GetHighlightKeywords()
    {
        List<string> l = new List<string>();
        l.Add(Prefix);
        l.Add(SerialNumber);
        l.Add(SalesModel);
        for (int i = 0; i < Details.Codes.Count; i++)
        {
            l.Add(Details.Codes[i]);
        }
        for (int i = 0; i < Details.Parts.Count; i++)
        {
            l.Add(Details.Parts[i]);
        }
        // Each search word is logged and then appended, so the list also depends on the current
        // contents of the shared static array.
        for (int i = 0; i < TelepathyLabManager.Searchwords.Length; i++)
        {
            Debug.Log(TelepathyLabManager.Searchwords[i]);
            l.Add(TelepathyLabManager.Searchwords[i]);
        }
        return l;
    }
}
