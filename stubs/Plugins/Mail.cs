// Stand-in for the UT mail composer plug-in (the device's mail app): Compose reports the subject, the body and the
// attachments' paths.
using System.Collections.Generic;
using UnityEngine;

namespace UT
{
    public class MailMessage
    {
        public string Subject = "", Body = "";
        public readonly List<string> Attachments = new List<string>();
        public MailMessage AddAttachment(string path) { Attachments.Add(path); return this; }
        public MailMessage SetSubject(string subject) { Subject = subject; return this; }
        public MailMessage SetBody(string body) { Body = body; return this; }
    }

    public static class Mail
    {
        public static void Compose(MailMessage message, string chooserTitle = "")
        {
            Engine.Report("mail composed: subject: " + message.Subject + "\nbody: " + message.Body + "\nattachments: " + string.Join(", ", message.Attachments));
        }
    }
}
