/*
 * Writes service reports or a text string to PDF files under Paths.SavePath/pdfs with iTextSharp,
 * then opens them in an Android viewer. createPDFFromReport lays out text paragraphs and base64
 * images for guided or unguided steps, followed by the part resolutions. CreatePDFFromHTML writes
 * a single paragraph. Both end in OpenPDF, which builds a FileProvider content URI and starts a
 * view intent, so each file is fully written and closed before the viewer starts.
 */
using iTextSharp.text;
using iTextSharp.text.pdf;
using System;
using UnityEngine;
using System.Linq;
using System.IO;

public class CreatePDF : MonoBehaviour
{
    public void createPDFFromReport(ServiceReport report, bool IsSourceCDS)
    {
        Document doc = new Document();
        if (!Directory.Exists(Paths.SavePath + "/pdfs"))
        {
            Directory.CreateDirectory(Paths.SavePath + "/pdfs");
        }




        // The serial number and the diagnostic code parts name the file, so a later report with
        // the same values overwrites it (FileMode.Create).
        string fileName = report.SerialNumber + "_" + report.DiagnosticCode.MID + "_" + report.DiagnosticCode.ComponentId + "_" + report.DiagnosticCode.Failure;


        try
        {
            // The writer attaches itself to doc; if the file cannot be created, the error is
            // logged and no PDF is written or opened.
            PdfWriter writer = PdfWriter.GetInstance(doc, new FileStream(Paths.SavePath + "/pdfs/" + fileName + ".pdf", FileMode.Create));
        }
        catch (Exception e)
        {
            Debug.Log(e.ToString());
            return;
        }

        // creates a new file at the specified location
        doc.Open();


        string body = "";
        // A space, not a line break; the actual line breaks come from the \n that follows it in
        // each line.
        string newline = " ";




        body += "Serial Number: " + report.SerialNumber;

        UT.MailMessage MyEmail = new UT.MailMessage();

        if (report.Guided)
        {
            body += newline + "\n\nDiagnostic Code: " + report.DiagnosticCode.MID + "-" + report.DiagnosticCode.ComponentId + "-" + report.DiagnosticCode.Failure;
            body += newline + "\n\nDiagnostic Description: " + report.DiagnosticDescription;
            body += newline + "\n\nRepair Notes: " + report.RepairNotes;

            // The guided header goes in its own paragraph, before the steps.
            doc.Add(new Paragraph(body));

            body = "";
            for (int i = 0; i < report.GuidedSteps.Count; i++)
            {


                string step = report.GuidedSteps[i].StepId;
                string result = report.GuidedSteps[i].ResultId;

                if (IsSourceCDS)
                {
                    // For this source, step and result hold IDs that are looked up in the local
                    // Steps and Results tables, falling back to the ID itself when no row matches;
                    // the stored text is URL-escaped, hence UnEscapeURL.
                    step = Login.SQLiteManager.db.Table<Steps>().Where(x => x.ID == step).FirstOrDefault()?.step ?? step;
                    step = WWW.UnEscapeURL(step);

                    result = Login.SQLiteManager.db.Table<Results>().Where(x => x.ID == result).FirstOrDefault()?.Result ?? result;
                    result = WWW.UnEscapeURL(result);
                }

                try
                {
                    // Keeps only the first line of the step, e.g. "Check fuse\nmore" becomes
                    // "Check fuse". With no newline, IndexOf gives -1, Substring throws, and the
                    // empty catch keeps the whole text.
                    int startIndex = 0;
                    int endIndex = step.IndexOf("\n");
                    step = step.Substring(startIndex, endIndex - startIndex);
                }
                catch
                {
                }

                body += newline + "\n\nStep: " + step;
                // Drops a "Result:" label already in the text so it does not appear twice.
                body += newline + "\nResult: " + result.Replace("Result:","");
                body += newline + "\nObserved: " + report.GuidedSteps[i].Observed;
                body += newline + "\n\n";

                // A step's images are added before its text paragraph, so they appear above that
                // step in the PDF.
                for (int j = 0; j < report.GuidedSteps[i].FileReferences.Count; j++)
                {
                    // FileRefId holds base64 image bytes; ScaleToFit shrinks the image into a 300
                    // by 300 box and keeps its aspect ratio.
                    iTextSharp.text.Image image = iTextSharp.text.Image.GetInstance(System.Convert.FromBase64String(report.GuidedSteps[i].FileReferences[j].FileRefId));
                    image.ScaleToFit(300f, 300f);
                    image.SpacingBefore = 10f;

                    image.SpacingAfter = 1f;

                    image.Alignment = Element.ALIGN_LEFT;

                    doc.Add(image);
                }

                doc.Add(new Paragraph(body));

                body = "";

            }

            // Report-level images come after all the steps, and only in the guided layout.
            if (report.FileReferences.Count > 0)
            {
                for (int i = 0; i < report.FileReferences.Count; i++)
                {
                    iTextSharp.text.Image image = iTextSharp.text.Image.GetInstance(System.Convert.FromBase64String(report.FileReferences[i].FileRefId));
                    image.ScaleToFit(300f, 300f);
                    image.SpacingBefore = 10f;

                    image.SpacingAfter = 1f;

                    image.Alignment = Element.ALIGN_LEFT;

                    doc.Add(image);
                }

            }




        }
        else
        {
            // Unguided steps are numbered from 1 and titled from their IE fields and time; their
            // images also come before their text.
            for (int i = 0; i < report.UnGuidedSteps.Count; i++)
            {
                string title = report.UnGuidedSteps[i].IETitle + " " + report.UnGuidedSteps[i].MediaNumber + " (" + report.UnGuidedSteps[i].IE + ") Date: " +  report.UnGuidedSteps[i].DateTime;
                

                body += newline + "\n\nStep " + (i+1).ToString() + ": " + title ;
                body += newline + "\nNotes: " + report.UnGuidedSteps[i].ActionNote;
                body += newline + "\n\n";


                for (int j = 0; j < report.UnGuidedSteps[i].FileReferences.Count; j++)
                {
                    iTextSharp.text.Image image = iTextSharp.text.Image.GetInstance(System.Convert.FromBase64String(report.UnGuidedSteps[i].FileReferences[j].FileRefId));
                    image.ScaleToFit(300f, 300f);
                    image.SpacingBefore = 10f;

                    image.SpacingAfter = 1f;

                    image.Alignment = Element.ALIGN_LEFT;

                    doc.Add(image);
                }

                doc.Add(new Paragraph(body));

                body = "";

            }


        }

        body = "";
       


        string sPartResolution = "";
      
        // Joins the part names with " , ", e.g. parts P1 and P2 give "P1 , P2"; the paragraph is
        // left out when there are no parts.
        for (int i = 0; i < report.PartResolution.Count; i++)
        {
            sPartResolution += report.PartResolution[i].Part;
            if (i != report.PartResolution.Count - 1)
            {
                sPartResolution += " , ";
            }
        }
        if (report.PartResolution.Count > 0)
        {
            body += newline + "\n\nPart(s) Resolution: " + sPartResolution;
            doc.Add(new Paragraph(body));
        }

        // Close finishes the PDF and closes the file stream; it must come before OpenPDF so the
        // viewer reads a complete file.
        doc.Close(); // close the Get Stream and the document

        OpenPDF(fileName);
    }


    public void CreatePDFFromHTML(string FileName ,string html)
    {
        Document doc = new Document();
        if (!Directory.Exists(Paths.SavePath + "/pdfs"))
        {
            Directory.CreateDirectory(Paths.SavePath + "/pdfs");
        }

        try
        {
            PdfWriter writer = PdfWriter.GetInstance(doc, new FileStream(Paths.SavePath + "/pdfs/" + FileName + ".pdf", FileMode.Create));
        }
        catch (Exception e)
        {
            Debug.Log(e.ToString());
            return;
        }

        // creates a new file at the specified location
        doc.Open();


        // The string is added as literal paragraph text; no markup in it is interpreted.
        doc.Add(new Paragraph(html));
        doc.Close(); // close the Get Stream and the document

        OpenPDF(FileName);
    }


    public void OpenPDF(string pdfName)
    {
        Debug.Log("here");
        // The path is relative. OpenPDFByAndroidActivity puts the app's internal files directory
        // in front of it, so the file is found only if Paths.SavePath is that same directory.
        OpenPDFByAndroidActivity("/pdfs/" + pdfName + ".pdf");
    }
    

    /// <summary>
    /// Android only: goes through the Java bridge to open the file in an external PDF viewer by way
    /// of a FileProvider content URI.
    /// </summary>
    public void OpenPDFByAndroidActivity(string path)
    {
        using (AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        {
            using (AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
            {

                string tempPath = currentActivity.Call<AndroidJavaObject>("getFilesDir").Call<string>("getCanonicalPath");

                AndroidJavaObject jo = new AndroidJavaObject("java.io.File", tempPath + path);

                // Get the content URI for the pdf file
                AndroidJavaObject _context = currentActivity.Call<AndroidJavaObject>("getApplicationContext");
                string packageName = _context.Call<string>("getPackageName");
                // This authority must match a FileProvider declared for the package, or
                // getUriForFile fails.
                string _uriName = packageName + ".fileprovider";

                AndroidJavaClass jc = new AndroidJavaClass("android.content.Intent");
                string ACTION_VIEW = jc.GetStatic<string>("ACTION_VIEW");
                AndroidJavaObject jo_aC = new AndroidJavaObject("android.content.Intent", ACTION_VIEW);

                int FLAG_ACTIVITY_NEW_TASK = jc.GetStatic<int>("FLAG_ACTIVITY_NEW_TASK");
                // The read-URI permission lets the viewer open the app's private file, and
                // NO_HISTORY keeps the viewer off the back stack once the user leaves it.
                int FLAG_GRANT_READ_URI_PERMISSION = jc.GetStatic<int>("FLAG_GRANT_READ_URI_PERMISSION");
                jo_aC.Call<AndroidJavaObject>("addFlags", FLAG_ACTIVITY_NEW_TASK);
                jo_aC.Call<AndroidJavaObject>("addFlags", FLAG_GRANT_READ_URI_PERMISSION);
                int FLAG_ACTIVITY_NO_HISTORY = jc.GetStatic<int>("FLAG_ACTIVITY_NO_HISTORY");
                jo_aC.Call<AndroidJavaObject>("addFlags", FLAG_ACTIVITY_NO_HISTORY);

                AndroidJavaClass classUri = new AndroidJavaClass("android.support.v4.content.FileProvider");

                AndroidJavaObject uri = classUri.CallStatic<AndroidJavaObject>("getUriForFile", _context, _uriName, jo);

                // The MIME type decides which apps can handle the intent.
                jo_aC.Call<AndroidJavaObject>("setDataAndType", uri, "application/pdf");

                currentActivity.Call("startActivity", jo_aC);
            }

        }
    }
}
