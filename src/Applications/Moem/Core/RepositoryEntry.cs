/*
 * Repository-level record with an id, an optional creation time and a name; only Update is
 * supported, while Insert and Delete throw NotSupportedException.
 */
using System;
using CysaTor.Text;

namespace CysaTor.Applications.Moem.Core
{
  public class RepositoryEntry: IRepositoryEntity
  {
    private string _name;

    public long Id { get; set; }

    public DateTime? CreationTime { get; set; }

    public string Name
    {
      // A null name reads back as an empty string.
      get { return _name ?? String.Empty; }
      set { _name = value; }
    }

    public void Insert(Repository repository)
    {
      throw new NotSupportedException();
    }

    public void Update(Repository repository)
    {
      if (repository == null) throw new ArgumentNullException("repository");
      repository.UpdateRepositoryEntry(this);
    }

    public void Delete(Repository repository)
    {
      throw new NotSupportedException();
    }

    public void Copy(RepositoryEntry entry)
    {
      if (entry == null) throw new ArgumentNullException("entry");
      Id = entry.Id;
      CreationTime = entry.CreationTime;
      // The backing field is copied, so a null name stays null instead of becoming empty.
      _name = entry._name; 
    }
  }
}
