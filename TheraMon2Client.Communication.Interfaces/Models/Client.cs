using System;

namespace TheraMon2Client.Communication.Interfaces.Models
{
    /// <summary>
    /// Common patient TheraMon communication interface model
    /// </summary>
    public class Client
    {
        /// <summary>
        /// Unique identifier of the client (patient)
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Salutation of the client (patient)
        /// </summary>
        public string Salutation { get; set; }

        /// <summary>
        /// Salutation (short) of the client (patient)
        /// </summary>
        public string Short { get; set; }

        /// <summary>
        /// Title of the client (patient)
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// First name of the client (patient)
        /// </summary>
        public string FirstName { get; set; }

        /// <summary>
        /// Last name of the client (patient)
        /// </summary>
        public string LastName { get; set; }

        /// <summary>
        /// Sex of the client (patient) (Male = True, Female = False)
        /// </summary>
        public bool Male { get; set; }

        /// <summary>
        /// Birthday of the client (patient)
        /// </summary>
        public DateTime? Birthday { get; set; }

        /// <summary>
        /// Social security number of the client (patient)
        /// </summary>
        public string Ssn { get; set; }

        /// <summary>
        /// Social insurance number of the client (patient)
        /// </summary>
        public string Healthfund { get; set; }

        /// <summary>
        /// Notes for the client (patient)
        /// </summary>
        public string Notes { get; set; }

        /// <summary>
        /// Client deletion flag (Deleted = True, Not deleted = False)
        /// </summary>
        public bool Deleted { get; set; }

        /// <summary>
        /// Date of last database entry update
        /// </summary>
        public string LastUpdate { get; set; }

        /// <summary>
        /// Convert the patient to text
        /// </summary>
        /// <returns>Patient as text</returns>
        public override string ToString()
        {
            // Produces the display text as last name, a space, then first name, for example
            // LastName "Doe" and FirstName "Jane" give "Doe Jane". String concatenation in C#
            // treats a null operand as empty, so this never throws on missing names: a null first
            // name yields "Doe " with a trailing space, and both names null yield a single space.
            // Any list or lookup that shows or matches patients by this text depends on that order
            // and that separator.
            return LastName + " " + FirstName;
        }
    }
}
