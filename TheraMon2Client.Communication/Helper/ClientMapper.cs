/*
 * Builds a Client from the child elements of root, or of the document element when none is given,
 * keeping most fields as raw strings.
 */
using System;
using System.Xml;
using TheraMon2Client.Communication.Interfaces;
using TheraMon2Client.Communication.Interfaces.Models;

namespace TheraMon2Client.Communication.Helper
{
    internal class ClientMapper
    {
        internal static Interfaces.Models.Client Map(TheraMonXmlDocument doc, XmlElement root = null)
        {
            if (root == null)
            {
                root = doc.DocumentElement;
            }

            var client = new Interfaces.Models.Client();
            // Id, Male and Deleted go through Guid.Parse and bool.Parse, so a missing or blank
            // element throws rather than giving a default.
            client.Id = Guid.Parse(doc.GetTheraMonValue(root, "Id"));
            client.Salutation = doc.GetTheraMonValue(root, "Salutation");            
            client.Short = doc.GetTheraMonValue(root, "Short");
            client.Title = doc.GetTheraMonValue(root, "Title");
            client.FirstName = doc.GetTheraMonValue(root, "FirstName");
            client.LastName = doc.GetTheraMonValue(root, "LastName");
            client.Male = bool.Parse(doc.GetTheraMonValue(root, "Male"));
            // A blank or missing Birthday becomes null.
            if (string.IsNullOrWhiteSpace(doc.GetTheraMonValue(root, "Birthday")))
            {
                client.Birthday = null;
            }
            else
            {
                // Unlike the chip dates, Birthday keeps whatever Kind DateTime.Parse returns and
                // is not relabelled as UTC.
                client.Birthday = DateTime.Parse(doc.GetTheraMonValue(root, "Birthday"));
            }

            client.Ssn = doc.GetTheraMonValue(root, "Ssn");
            client.Healthfund = doc.GetTheraMonValue(root, "Healthfund");
            client.Notes = doc.GetTheraMonValue(root, "Notes");
            client.Deleted = bool.Parse(doc.GetTheraMonValue(root, "Deleted"));
            client.LastUpdate = doc.GetTheraMonValue(root, "LastUpdate");
            return client;
        }        
    }
}
