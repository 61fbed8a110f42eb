namespace MyLib2018
{
    /// <summary>
    /// Settings read from or to be written to a module.
    /// </summary>
    public class CKPParam
    {
        public string name;
    }
}
