/*
 * Represents an outline node that refers to an entry and one of its contents, and places it on a
 * grid where X is the indent level and Y is the line index. Insert, Update and Delete check for a
 * null repository and then pass the node to the matching repository method. CreateCopy duplicates
 * every field, including the Id.
 */
using System;

using CysaTor.Entities;
using CysaTor.Geometry;

namespace CysaTor.Applications.Moem.Core
{
	public class EntryNode : INode
	{
		/// <summary>
		/// New nodes start with DefaultStyle, so they are plain items and not titles until Style is
		/// changed.
		/// </summary>
		public EntryNode()
		{
			this.Style = DefaultStyle;
		}

		public static EntryNodeStyle DefaultStyle
		{
			get { return EntryNodeStyle.Item; }
		}

		#region INode Members

		public long Id { get; set; }

		public NodeType NodeType
		{
			get { return NodeType.Entry; }
		}

		Vector2I location;
		public Vector2I Location
		{
			get { return this.location; }
			set { this.location = value; }
		}

		public int LineIndex
		{
			get { return this.location.Y; }
			set { this.location.Y = value; }
		}

		public int IndentLevel
		{
			get { return this.location.X; }
			set { this.location.X = value; }
		}

		public long ContainingPageId { get; set; }

		#endregion

		#region ICloneable<INode> Members

		public INode CreateCopy()
		{
			// The copy keeps the source's Id, and its location is set through the backing field.
			EntryNode node = new EntryNode
			{
				Id = this.Id,
				location = this.location,
				ContainingPageId = this.ContainingPageId,
				EntryId = this.EntryId,
				ContentId = this.ContentId,
				Style = this.Style
			};

			return node;
		}

		#endregion

		#region IRepositoryEntity Members

		public void Insert(Repository repository)
		{
			if (repository == null)
			{
				throw new ArgumentNullException("repository");
			}

			repository.InsertEntryNode(this);
		}

		public void Update(Repository repository)
		{
			if (repository == null)
			{
				throw new ArgumentNullException("repository");
			}

			repository.UpdateEntryNode(this);
		}

		public void Delete(Repository repository)
		{
			if (repository == null)
			{
				throw new ArgumentNullException("repository");
			}

			repository.DeleteEntryNode(this);
		}

		#endregion

		#region EntryNode Members

		public long EntryId { get; set; }
		public long ContentId { get; set; }

		public EntryNodeStyle Style { get; set; }
		/// <summary>
		/// True only for the Title style, so every other style counts as not a title.
		/// </summary>
		public bool IsTitle
		{
			get { return this.Style == EntryNodeStyle.Title; }
		}

		#endregion
	} // EntryNode
} // CysaTor.Applications.Moem.Core
