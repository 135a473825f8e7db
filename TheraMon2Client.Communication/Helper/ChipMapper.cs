/*
 * Builds a Chip from XML by reading each field as a direct child element of root, or of the
 * document element when no root is given, so the same code serves a single-object reply and one
 * item inside a list.
 */
using System;
using System.Xml;
using TheraMon2Client.Communication.Interfaces;
using TheraMon2Client.Communication.Interfaces.Models;

namespace TheraMon2Client.Communication.Helper
{
    internal class ChipMapper
    {
        internal static Chip Map(TheraMonXmlDocument doc, XmlElement root = null)
        {
            if (root == null)
            {
                root = doc.DocumentElement;
            }

            var chip = new Chip();
            // A missing element reads as an empty string, which makes Guid.Parse and bool.Parse
            // throw. So Id, ClientId, CategoryId, Deleted and Locked are required, and
            // ActivationDate is required too.
            chip.Id = Guid.Parse(doc.GetTheraMonValue(root, "Id"));
            chip.ClientId = Guid.Parse(doc.GetTheraMonValue(root, "ClientId"));
            chip.ActivationDate = DateTime.Parse(doc.GetTheraMonValue(root, "ActivationDate"));
            // Rebuilding from Ticks only relabels the Kind as UTC; the clock value parsed above is
            // kept as it is, not converted.
            chip.ActivationDate = new DateTime(chip.ActivationDate.Ticks, DateTimeKind.Utc);
            // TestDate and LockedDate are optional: blank or missing text gives null instead of a
            // parse error.
            if (string.IsNullOrWhiteSpace(doc.GetTheraMonValue(root, "TestDate")))
            {
                chip.TestDate = null;
            }
            else
            {
                chip.TestDate = DateTime.Parse(doc.GetTheraMonValue(root, "TestDate"));
                chip.TestDate = new DateTime(chip.TestDate.Value.Ticks, DateTimeKind.Utc);
            }

            chip.CategoryId = Guid.Parse(doc.GetTheraMonValue(root, "CategoryId"));
            chip.Deleted = bool.Parse(doc.GetTheraMonValue(root, "Deleted"));
            chip.Locked = bool.Parse(doc.GetTheraMonValue(root, "Locked"));
            if (string.IsNullOrWhiteSpace(doc.GetTheraMonValue(root, "LockedDate")))
            {
                chip.LockedDate = null;
            }
            else
            {
                chip.LockedDate = DateTime.Parse(doc.GetTheraMonValue(root, "LockedDate"));
                chip.LockedDate = new DateTime(chip.LockedDate.Value.Ticks, DateTimeKind.Utc);
            }

            chip.Notes = doc.GetTheraMonValue(root, "Notes");
            chip.Serial = doc.GetTheraMonValue(root, "Serial");
            chip.LastUpdate = doc.GetTheraMonValue(root, "LastUpdate");            
            return chip;
        }
    }
}
