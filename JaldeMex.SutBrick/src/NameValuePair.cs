namespace JaldeMex.SutBrick
{
    /// <summary>
    /// One named value of the list forms of SutConnect (SetApplicationValues,
    /// UpdateProductMinMaxAvgValues); each pair is queued as an item of its own.
    /// </summary>
    public class NameValuePair
    {
        public string Name { get; set; }
        public double Value { get; set; }
    }
}
