namespace TheraMon2Client.DataTerminal.Helpers
{
    /// <summary>
    /// Counter that starts over at 0 when it reaches its limit.
    /// </summary>
    public class ResetableCounter
    {
        private readonly int _limit;

        public ResetableCounter(int limit = int.MaxValue)
        {
            _limit = limit;
        }

        public int Value { get; private set; }

        public void Increase()
        {
            Value = Value + 1 >= _limit ? 0 : Value + 1;
        }

        public void Reset()
        {
            Value = 0;
        }
    }
}
