namespace View3DStructures
{
    /// <summary>
    /// Describes an import filter offered by the FileImportDialog
    /// </summary>
    public class ImportFilterDescription
    {
        public int ID;
        public string Name;
        public string Description;

        /// <summary>
        /// The ListBox of the FileImportDialog shows these objects directly, so only the name is displayed.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
