using System;
using GenericUnits.Utils;
using System.Xml;

namespace GenericUnits.CodeHierarchy
{
	public abstract class AbstractedTreeElement
	{
		public AbstractedTreeTrunk Parent
		{
			get { return _Parent; }
			set
			{
				// Checks the current parent, so once one is set any later assignment throws,
				// including a reset to null.
				if (Parent != null)
					throw new InvalidOperationException("One AbstractedTreeElement cannot have more than One parent");
				_Parent = value;
			}
		}

		public string Name { get; protected set; }


		private AbstractedTreeTrunk _Parent;

		public AbstractedTreeElement(string Name)
		{
			if (string.IsNullOrEmpty(Name))
				throw new InvalidOperationException("name parameter cannot be null nor empty");

			// Passes the guard because no parent has been set yet.
			Parent = null;
			this.Name = Name;
		}

		/// <summary>
		/// Convert a tree element to his XML description
		/// </summary>
		/// <returns>his XML description</returns>
		public abstract string ToCodeHierarchy();


        /// <summary>
        /// Make the XmlReader to go to next start/end node
        /// </summary>
        protected static void NextXmltag(ref XmlReader Xml)
        {
            // Always reads at least once, so a reader already on an element moves past it. Stops
            // at the next element or end tag, or when the stream ends.
            while( Xml.Read() && Xml.NodeType != XmlNodeType.Element && Xml.NodeType != XmlNodeType.EndElement )
            { }
        }
	}
}
