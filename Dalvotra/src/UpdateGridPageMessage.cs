namespace Dalvotra
{
    /// <summary>
    /// Message for updating the main grid page
    /// </summary>
    public class UpdateGridPageMessage
    {
        public string message { get; set; }
    }
}
