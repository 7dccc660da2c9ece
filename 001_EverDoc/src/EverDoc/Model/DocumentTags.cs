/*
 * Links one document to one tag by string IDs, with its own Guid.
 */
using System;

namespace EverDoc.Model {
	public class DocumentTags {
		public String Guid { get; set; }
		public String DocumentID { get; set; }
		public String TagID { get; set; }
	}
}
