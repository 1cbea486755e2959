using System;
using System.Collections.Generic;

namespace CysaTor.Applications.Moem.Core
{
  /// <summary>
  /// Provides utilities for operations.
  /// </summary>
  public class RepositoryOperationContext
  {
    private Dictionary<long, IRepositoryEntity> updatingEntities;

    /// <summary>
    /// Initializes a <see cref="RepositoryOperationContext"/>.
    /// </summary>
    public RepositoryOperationContext(Repository repository)
    {
      if (repository == null) throw new ArgumentNullException("repository");
      Repository = repository;
      updatingEntities = new Dictionary<long, IRepositoryEntity>();
    }

    /// <summary>
    /// Gets the <see cref="Repository"/> managed by the context.
    /// </summary>
    public Repository Repository { get; private set; }

    /// <summary>
    /// Defers the update of an entity to the end of the operation.
    /// </summary>
    /// <param name="entity">The entity whose update to defer.</param>
    /// <exception cref="ArgumentNullException">
    /// <para><paramref name="entity"/> is null.</para>
    /// </exception>
    /// <remarks>This allows the entity to be modified one or more times in
    /// memory before inflicting the update to the database.</remarks>
    public void UpdateEntity(IRepositoryEntity entity)
    {
      if (entity == null) throw new ArgumentNullException("entity");

      // Keyed by id, so later changes to the same entity replace the earlier one and only the last
      // is written.
      if (updatingEntities.ContainsKey(entity.Id))
      {
        updatingEntities[entity.Id] = entity;
      }
      else
      {
        updatingEntities.Add(entity.Id, entity);
      }
    }

    /// <summary>
    /// Executes the deferred updates and then clears the deferred update
    /// collection.
    /// </summary>
    public void ExecuteEntityUpdates()
    {
      foreach (var entity in updatingEntities)
      {
        Repository.UpdateEntity(entity.Value);
      }

      // Cleared so the next execute or undo does not write these entities again.
      updatingEntities.Clear();
    }
  }
}
