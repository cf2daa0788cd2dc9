namespace ParserInterfaces
{
    /// <summary>
    /// One named row, such as an operation name stored in the database.
    /// </summary>
    public class SampleTable
    {
        public string Name { get; set; }
    }
}
