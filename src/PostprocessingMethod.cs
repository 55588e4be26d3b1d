using System;
using System.Linq;

namespace View3DStructures
{
    /// <summary>
    /// Describes a method how particles should be colored after further processing
    /// </summary>
    public class PostprocessingMethod
    {
        string _name;
        int _ID;

        /// <summary>
        /// Name of the Method
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// The ID of the method; as defined by the kernel
        /// </summary>
        public int ID
        {
            get { return _ID; }
            set { _ID = value; }
        }

        /// <summary>
        /// Set comparison along ID
        /// </summary>
        public override bool Equals(object obj)
        {
            // Only the ID counts, so entries with the same ID but different names are equal. Null
            // or any other type falls back to reference equality and so is never equal.
            if (obj is PostprocessingMethod) return ID == ((PostprocessingMethod)obj).ID;
            else return base.Equals(obj);
        }

        /// <summary>
        /// Get hashcode from ID
        /// </summary>
        public override int GetHashCode()
        {
            // The hash is the ID itself, so methods that compare equal always hash alike.
            return ID;
        }

        /// <summary>
        /// WPF lists and combo boxes that show these objects directly display only the name.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Returns an array of methods.
        /// </summary>
        public static PostprocessingMethod[] GetAllMethods()
        {
            // Each call builds new objects, so callers must match entries by Equals rather than by
            // reference. IDs must stay unique.
            return new PostprocessingMethod[]{
                new PostprocessingMethod(){ID = 0, Name = "unicolor (blue)"},
                new PostprocessingMethod(){ID = 1, Name = "HSL (\"from blue to red\")"},
                new PostprocessingMethod(){ID = 2, Name = "Huber (unknown=0, fluid=1, fcc=2, hcp=3)"},
                new PostprocessingMethod(){ID = 3, Name = "black and white"},
                new PostprocessingMethod(){ID = 4, Name = "grayscale"}};
        }
    }
}
