namespace BelsaTra.BaseServicesNet
{
    /// <summary>
    /// The running mean of the values given to Update. Until the first update, Value is the
    /// initial value (for instance -1 for "not measured yet").
    /// </summary>
    public class AverageDoubleValue
    {
        private double sum;
        private long count;

        public AverageDoubleValue(double initialValue)
        {
            Value = initialValue;
        }

        public double Value { get; private set; }

        public void Update(double value)
        {
            sum += value;
            count++;
            Value = sum / count;
        }
    }
}
