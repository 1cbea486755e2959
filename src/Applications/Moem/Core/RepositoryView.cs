/*
 * Holds the current page, the current node and the selected nodes of a repository, all by id, and
 * raises an event when one of them changes. The entity properties look up their id in the
 * repository on each read, and setting null stores 0. Update copies another view's state, and
 * events fire only for values that differ.
 */
using System;
using System.Collections.Generic;
using CysaTor.Collections;

namespace CysaTor.Applications.Moem.Core
{
  public class RepositoryView: ICloneable<RepositoryView>
  {
    //------------
    #region Events
    //----------

    public event EventHandler CurrentPageChanged;
    public event EventHandler CurrentNodeChanged;
    public event EventHandler SelectedNodesChanged;
    //--------
    #endregion
    //------------

    #region Fields
    //----------

    private long currentPageId;
    private long currentNodeId;

    #endregion

    //----------
    #region Initialization
    //--------------------

    public RepositoryView(Repository repository)
    {
      if (repository == null) throw new ArgumentNullException("repository");
      Repository = repository;

      // The list is exposed directly, so changing it by hand raises no SelectedNodesChanged; only
      // ResetSelectedNodeIds does.
      SelectedNodeIds = new List<long>();
    }

    //--------------------
    #endregion

    //----------
    #region Properties
    //--------------------

    public Repository Repository { get; private set; }

    public long CurrentPageId
    {
      get { return currentPageId; }
      set
      {
        // Assigning the same id raises no event.
        if (value != currentPageId)
        {
          currentPageId = value;
          OnCurrentPageChanged(EventArgs.Empty);
        }
      }
    }

    public Page CurrentPage
    {
      get { return Repository.FindEntity<Page>(currentPageId); }
      // Null becomes id 0, going through CurrentPageId so the change event still fires.
      set { CurrentPageId = (value != null) ? value.Id : 0; }
    }

    public long CurrentNodeId
    {
      get { return currentNodeId; }
      set
      {
        if (value != currentNodeId)
        {
          currentNodeId = value;
          OnCurrentNodeChanged(EventArgs.Empty);
        }
      }
    }

    public INode CurrentNode
    {
      get { return Repository.FindEntity<INode>(currentNodeId); }
      set { CurrentNodeId = (value != null) ? value.Id : 0; }
    }

    public IList<long> SelectedNodeIds { get; private set; }

    //--------------------
    #endregion

    //------------
    #region Methods
    //----------

    public RepositoryView CreateCopy()
    {
      // Fields are set directly, so building the copy raises no change events.
      var result = new RepositoryView(Repository)
      {
        currentPageId = currentPageId, currentNodeId = currentNodeId
      };
      result.SelectedNodeIds.CopyTo(SelectedNodeIds);
      return result;
    }

    public void ResetSelectedNodeIds(IEnumerable<long> ids)
    {
      if (ids == null) throw new ArgumentNullException("ids");

      // The ids are read into a new list once, so a lazy sequence is enumerated only once.
      var idList = new List<long>(ids);
      // The check is order-sensitive: [1,2] against [2,1] counts as different and raises the
      // event.
      var areDifferent = idList.Count != SelectedNodeIds.Count;
      if (!areDifferent)
      {
        for (var i = 0; i < idList.Count; i++)
        {
          if (idList[i] != SelectedNodeIds[i])
          {
            areDifferent = true;
            break;
          }
        }
      }

      if (areDifferent)
      {
        SelectedNodeIds.Reset(idList);
        OnSelectedNodesChanged(EventArgs.Empty);
      }
    }

    public void Update(RepositoryView view)
    {
      if (view == null) throw new ArgumentNullException("view");

      // Events fire in page, node, selection order, each only if its value changed.
      CurrentPageId = view.currentPageId;
      CurrentNodeId = view.currentNodeId;
      ResetSelectedNodeIds(view.SelectedNodeIds);
    }
    //--------
    #endregion
    //------------

    //------------
    #region Protected Methods
    //----------

    protected virtual void OnCurrentPageChanged(EventArgs e)
    {
      if (CurrentPageChanged != null)
      {
        // Handlers run synchronously inside the setter, after the field already holds the new
        // value.
        CurrentPageChanged(this, e);
      }
    }

    protected virtual void OnCurrentNodeChanged(EventArgs e)
    {
      if (CurrentNodeChanged != null)
      {
        CurrentNodeChanged(this, e);
      }
    }

    protected virtual void OnSelectedNodesChanged(EventArgs e)
    {
      if (SelectedNodesChanged != null)
      {
        SelectedNodesChanged(this, e);
      }
    }
    //--------
    #endregion
    //------------
  }
}
