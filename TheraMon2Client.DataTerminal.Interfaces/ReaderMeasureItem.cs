/*
 * One measurement: a decimal Value with a flag telling whether it is a voltage reading.
 */
namespace TheraMon2Client.DataTerminal.Interfaces
{
    public class ReaderMeasureItem
    {
        public decimal Value { get; set; }
        public bool IsVoltage { get; set; }

        public ReaderMeasureItem(decimal dVal, bool bIsVoltage)
        {
            Value = dVal;
            IsVoltage = bIsVoltage;
        }
    }
}
