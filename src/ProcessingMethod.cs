/*
 * Holds the list of particle processing methods, each known to the kernel by an integer ID, with a
 * display name and, for some methods, the label and default text of one parameter. GetAllMethods
 * builds a new array of new instances on every call, so a caller that edits an entry does not
 * change what later calls return. Equality and hashing use only ID, so two instances with the same
 * ID but different names count as the same method in sets and dictionaries. ToString returns Name,
 * so instances can be shown directly in a list.
 */
using System;
using System.Linq;

namespace View3DStructures
{
    /// <summary>
    /// Describes a method how particles should be processed
    /// </summary>
    public class ProcessingMethod
    {
        string _name;
        int _ID;
        /// <summary>
        /// Label for the method's single parameter; methods without one set it to string.Empty
        /// rather than null.
        /// </summary>
        string _param;
        /// <summary>
        /// Default kept as text, for example "6" or "12", not as a number.
        /// </summary>
        string _paramdef;
        bool _acceptsParameters;

        /// <summary>
        /// Name of the Method
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// ID as defined by the kernel
        /// </summary>
        public int ID
        {
            get { return _ID; }
            set { _ID = value; }
        }

        /// <summary>
        /// Name of the parameter
        /// </summary>
        public string Parameter
        {
            get { return _param; }
            set { _param = value; }
        }

        /// <summary>
        /// Default value of the Parameter
        /// </summary>
        public string ParameterDefault
        {
            get { return _paramdef; }
            set { _paramdef = value; }
        }

        /// <summary>
        /// Does the method accept parameters
        /// </summary>
        public bool AcceptsParameters
        {
            get { return _acceptsParameters; }
            set { _acceptsParameters = value; }
        }

        /// <summary>
        /// Set comparison along ID
        /// </summary>
        public override bool Equals(object obj)
        {
            // Only ID is compared, so names and parameters are ignored. Any other kind of object
            // goes to object.Equals, which compares references, so a plain int 3 never equals the
            // method with ID 3.
            if (obj is ProcessingMethod) return ID == ((ProcessingMethod)obj).ID;
            else return base.Equals(obj);
        }

        /// <summary>
        /// Get hashcode from ID
        /// </summary>
        public override int GetHashCode()
        {
            // The ID itself is the hash, which keeps hashing consistent with Equals: equal IDs
            // always give equal hashes.
            return ID;
        }

        public override string ToString()
        {
            // Gives null if Name was never set.
            return Name;
        }

        /// <summary>
        /// Return an array of methods
        /// </summary>
        public static ProcessingMethod[] GetAllMethods()
        {
            // IDs run from 0 to 10 in array order, so each entry's ID equals its index. For
            // example, GetAllMethods()[7] is the method with ID 7, "local bond order q4".
            return new ProcessingMethod[]{
                new ProcessingMethod(){ID = 0, Name = "no operation", AcceptsParameters = false, Parameter=string.Empty, ParameterDefault = string.Empty},
                new ProcessingMethod(){ID = 1, Name = "by species", AcceptsParameters = false, Parameter=string.Empty, ParameterDefault = string.Empty},
                new ProcessingMethod(){ID = 2, Name = "by coordinate (x-Axis)", AcceptsParameters = false, Parameter=string.Empty, ParameterDefault = string.Empty},
                new ProcessingMethod(){ID = 3, Name = "by coordinate (y-Axis)", AcceptsParameters = false, Parameter=string.Empty, ParameterDefault = string.Empty},
                new ProcessingMethod(){ID = 4, Name = "by coordinate (z-Axis)", AcceptsParameters = false, Parameter=string.Empty, ParameterDefault = string.Empty},
                new ProcessingMethod(){ID = 5, Name = "local anisotropic order (Legendre P2)", 
                                                    AcceptsParameters = true, Parameter="nearest neighbors", ParameterDefault = "6"},
                new ProcessingMethod(){ID = 6, Name = "local anisotropic order (Legendre P4)",
                                                    AcceptsParameters = true, Parameter="nearest neighbors", ParameterDefault = "6"},
                new ProcessingMethod(){ID = 7, Name = "local bond order q4",
                                                    AcceptsParameters = true, Parameter="nearest neighbors", ParameterDefault = "12"},
                new ProcessingMethod(){ID = 8, Name = "local bond order q6",
                                                    AcceptsParameters = true, Parameter="nearest neighbors", ParameterDefault = "12"},
                new ProcessingMethod(){ID = 9, Name = "local bond order simplified (Huber, Steinhardt, Frenkel)", 
                                                    AcceptsParameters = false, Parameter="nearest neighbors", ParameterDefault = "12"},
                new ProcessingMethod(){ID = 10, Name = "local bond order (Huber, Steinhardt, Frenkel)", 
                                                    AcceptsParameters = false, Parameter="nearest neighbors", ParameterDefault = "12"}};
        }
    }
}
