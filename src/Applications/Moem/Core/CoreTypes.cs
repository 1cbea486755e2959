/*
 * Defines the core contracts of the Moem model. Every entity has a settable long Id, repository
 * entities add Insert, Update and Delete against a Repository, and nodes build on both. A
 * repository document holds lists of contents, entries, nodes and pages, and reads or writes them
 * through text readers and writers.
 */
using System.Collections.Generic;
using System.IO;

namespace CysaTor.Applications.Moem.Core
{
	public enum EntryNodeStyle
	{
		Unknown = 0,
		Item = 1,
		Title = 2,
	}
	
	public interface IEntity
	{
		long Id { get; set; }
	}
	
	/// <summary>
	/// A node can be copied, stored and looked up by Id. It also records a position, a line index,
	/// an indent level and the id of the page that contains it.
	/// </summary>
	public interface INode : ICloneable<INode>, IRepositoryEntity, IEntity
	{
		NodeType NodeType { get; }
		
		CysaTor.Geometry.Vector2I Location { get; set; }
		
		int LineIndex { get; set; }
		
		int IndentLevel { get; set; }
		
		long ContainingPageId { get; set; }
	}
	
	public interface IRepositoryConverter
	{
		int OldVersion { get; }
		
		int NewVersion { get; }
		
		void Execute (string directory);
	}
	
	public interface IRepositoryDocument
	{
		RepositoryEntry RepositoryEntry { get; set; }
		
		IList<Content> Contents { get; }
		
		IList<Entry> Entries { get; }
		
		IList<INode> Nodes { get; }
		
		IList<Page> Pages { get; }
		
		void Load (TextReader sourceReader);
		
		void Save (TextWriter outputWriter);
	}
	
	public interface IRepositoryEntity : IEntity
	{
		void Insert (Repository repository);
		
		void Update (Repository repository);
		
		void Delete (Repository repository);
	}
	
	public enum NodeType
	{
		Unknown = 0,
		Entry = 1,
	}
	
	/// <summary>
	/// Both delegates take only class types that implement IRepositoryEntity.
	/// </summary>
	public delegate void PropertyValueSetter<TEntity, TValue> (TEntity entity, TValue value) where TEntity : class, IRepositoryEntity;
	
	public delegate IList<long> ReferenceListSelector<TEntity> (TEntity entity) where TEntity : class, IRepositoryEntity;
}
