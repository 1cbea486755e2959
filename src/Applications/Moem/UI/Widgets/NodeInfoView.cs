/*
 * Widget that shows a text summary of one node from a Repository: its one-based line and indent
 * position, outline child and descendant counts, the entry's times, a read-only note and a copy
 * count. Two LockableActions drive it. One rebuilds the text and its text block boxes, and the
 * other applies theme colors, places the boxes with a (4, 4) offset and sets the widget Size.
 * Every setter and event handler runs the text rebuild before the layout, so layout always works
 * on freshly built boxes. sizeChangingLockCounter is locked while UpdateLayout sets Size, so a
 * LayoutImpl call arriving in that window returns without running layout again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using CysaTor.Collections;
using CysaTor.Geometry;
using CysaTor.Media;
using CysaTor.UI;
using CysaTor.UI.Framework;
using CysaTor.UI.Framework.Widgets;
using CysaTor.UI.Text;
using CysaTor.Text;

using CysaTor.Applications.Moem.Core;

namespace CysaTor.Applications.Moem.UI.Widgets
{
	internal class NodeInfoView : Widget
	{
		/// <summary>
		/// Runs UpdateNodeInfoText. It is always executed before uiLayoutUpdater, so colors and
		/// positions are applied to the newly built boxes.
		/// </summary>
		private LockableAction uiNodeInfoTextUpdater;
		private LockableAction uiLayoutUpdater;

		private TextChunkBuilder textChunkBuilder;
		private TextBlockBuilder textBlockBuilder;
		private SolidColoredBox backgroundBox;
		private List<TextBlockBoxBase> textBlockBoxList;
		/// <summary>
		/// Holds each box's location as the builder produced it. UpdateLayout adds the offset to
		/// this stored value every time, so repeated layouts do not keep shifting boxes that were
		/// already offset.
		/// </summary>
		private Dictionary<TextBlockBoxBase, Vector2I> textBlockBoxLocalLocations;

		//	Optimization: Delayed Size calculation.
		private LockCounter sizeChangingLockCounter;

		private NotebookTheme theme;
		private NotebookTextLineSettings textLineSettings;
		private Repository repository;
		/// <summary>
		/// Reset to 0 by Repository_NodeDeleted when the node being shown is deleted.
		/// </summary>
		private long currentNodeId;

		public NodeInfoView()
		{
			this.uiNodeInfoTextUpdater = new LockableAction(UpdateNodeInfoText);
			this.uiLayoutUpdater = new LockableAction(UpdateLayout);

			this.textChunkBuilder = new TextChunkBuilder();
			// Boxes created by the builder are TextBlockBox instances owned by this widget, and
			// they share the one chunk builder whose Font is set before each rebuild.
			this.textBlockBuilder = new TextBlockBuilder
			{
				TextBlockActivator = () => new TextBlockBox(this),
				ChunkBuilder = this.textChunkBuilder,
			};
			this.backgroundBox = new SolidColoredBox(this)
			{
				ShowsBorder = true,
			};
			this.textBlockBoxList = new List<TextBlockBoxBase>();
			this.textBlockBoxLocalLocations = new Dictionary<TextBlockBoxBase, Vector2I>();
			//	Optimization: Delayed Size calculation.
			this.sizeChangingLockCounter = new LockCounter();
		}

		public NotebookTheme Theme
		{
			get { return this.theme; }
			set
			{
				// A theme only changes colors and layout, so the text is not rebuilt here.
				if (value != this.theme)
				{
					this.theme = value;
					this.uiLayoutUpdater.Execute();
				}
			}
		}
		public NotebookTextLineSettings TextLineSettings
		{
			get { return this.textLineSettings; }
			set
			{
				if (value != this.textLineSettings)
				{
					// Detach from the old settings before attaching to the new ones, so font
					// changes on a settings object no longer in use stop triggering rebuilds.
					if (this.textLineSettings != null)
					{
						this.textLineSettings.FontChanged -= TextLineSettings_FontChanged;
					}
					this.textLineSettings = value;
					if (this.textLineSettings != null)
					{
						this.textLineSettings.FontChanged += TextLineSettings_FontChanged;
					}
					this.uiNodeInfoTextUpdater.Execute();
					this.uiLayoutUpdater.Execute();
				}
			}
		}
		public Repository Repository
		{
			get { return this.repository; }
			set
			{
				if (value != this.repository)
				{
					// Detach from the old repository's events first, so its node changes no longer
					// refresh this view after the swap.
					if (this.repository != null)
					{
						this.repository.NodeUpdated -= Repository_NodeUpdated;
						this.repository.NodeDeleted -= Repository_NodeDeleted;
					}
					this.repository = value;
					if (this.repository != null)
					{
						this.repository.NodeUpdated += Repository_NodeUpdated;
						this.repository.NodeDeleted += Repository_NodeDeleted;
					}
					this.uiNodeInfoTextUpdater.Execute();
					this.uiLayoutUpdater.Execute();
				}
			}
		}
		public long CurrentNodeId
		{
			get { return this.currentNodeId; }
			set
			{
				if (value != this.currentNodeId)
				{
					this.currentNodeId = value;
					this.uiNodeInfoTextUpdater.Execute();
					this.uiLayoutUpdater.Execute();
				}
			}
		}

		/// <summary>
		/// Forwards to both actions. Pair it with ResumeUpdate around a batch of property changes.
		/// </summary>
		public void SuspendUpdate()
		{
			this.uiNodeInfoTextUpdater.Suspend();
			this.uiLayoutUpdater.Suspend();
		}
		public void ResumeUpdate()
		{
			this.uiNodeInfoTextUpdater.Resume();
			this.uiLayoutUpdater.Resume();
		}

		protected override void UpdateBoxesImpl(WidgetScreen screen)
		{
			screen.AttachBox(this.backgroundBox);
			foreach (TextBlockBoxBase item in this.textBlockBoxList)
			{
				screen.AttachBox(item);
			}
		}
		/// <summary>
		/// Skipped while UpdateLayout is setting Size, which prevents running layout again from
		/// inside layout.
		/// </summary>
		protected override void LayoutImpl()
		{
			//	Optimization: Delayed Size calculation.
			if (this.sizeChangingLockCounter.IsLocked)
			{
				return;
			}

			this.uiLayoutUpdater.Execute();
		}

		private void UpdateNodeInfoText()
		{
			// Clearing first means the early returns below leave an empty list, which UpdateLayout
			// then sizes to Vector2I.Zero.
			this.textBlockBoxList.Clear();
			this.textBlockBoxLocalLocations.Clear();
			if (this.textLineSettings == null || this.repository == null)
			{
				return;
			}
			INode node = this.repository.FindEntity<INode>(this.currentNodeId);
			if (node == null)
			{
				return;
			}			

			StringBuilder buffer = new StringBuilder();
			
			// WriteLocation already ends its line, so this extra AppendLine leaves a blank
			// separator line. Each later section gets a separator only when it reports that it
			// wrote something.
			this.WriteLocation(buffer, node);
			buffer.AppendLine();

			if (WriteOutlineInfo(buffer, node))
			{
				buffer.AppendLine();
			}
			if (WriteDateTime(buffer, node))
			{
				buffer.AppendLine();
			}
			if (WriteReadOnly(buffer, node))
			{
				buffer.AppendLine();
			}
            // Last section, so no separator follows it.
            this.WriteNodeCount(buffer, node);

			// Set before CreateLines so the boxes are built and measured with the current font.
			this.textChunkBuilder.Font = this.textLineSettings.Font;
			// Flattens logical lines, then physical lines, then blocks into one list in text
			// order, recording each box's starting Location.
			foreach (TextBlockLine line in textBlockBuilder.CreateLines(buffer.ToString(), Int32.MaxValue))
			{
				foreach (TextBlockPhysicalLine physicalLine in line.PhysicalLines)
				{
					foreach (TextBlockBoxBase textBox in physicalLine.TextBlocks)
					{
						this.textBlockBoxList.Add(textBox);
						this.textBlockBoxLocalLocations.Add(textBox, textBox.Location);
					}
				}
			}
		}
		/// <summary>
		/// Location is zero-based and shown one-based. A node at X = 0, Y = 2 prints the line
		/// number 3 and the indent level 1.
		/// </summary>
		private void WriteLocation(StringBuilder buffer, INode node)
		{
            Vector2I location = node.Location;

			buffer.Append(UIText.LineNumber);
			buffer.Append(' ');
			buffer.Append(Serializer.EncodeInt32(location.Y + 1));
			buffer.Append(' ');
			buffer.Append('/');
			buffer.Append(' ');
			buffer.Append(UIText.IndentLevel);
			buffer.Append(' ');
			buffer.Append(Serializer.EncodeInt32(location.X + 1));
			buffer.AppendLine();
		}
		/// <summary>
		/// Loads every node of the containing page and sorts them by location before building the
		/// outline tree. The lookup uses == on an interface type, which compares references, so
		/// nodeItem is found only when FindEntities yields the same object as the earlier
		/// FindEntity.
		/// </summary>
		private bool WriteOutlineInfo(StringBuilder buffer, INode node)
		{
			Page page = (node != null) ? this.repository.FindEntity<Page>(node.ContainingPageId) : null;
			List<INode> nodeList = new List<INode>();
			if (page != null)
			{
				nodeList.AddRange(this.repository.FindEntities<INode>(page.NodeIds));
				nodeList.Sort((left, right) => NodeHelper.CompareByLocation(left, right));
			}
			bool anyWritten = false;
			TreeNode<INode> root = NodeHelper.CreateOutline(nodeList);
			if (root != null)
			{
				TreeNode<INode> nodeItem = root.Find(item => (item == node));
				if (nodeItem != null)
				{
					int childCount = nodeItem.Children.Count;
					if (childCount > 0)
					{
						// Direct children only. The next block counts everything
						// TraverseDescendants yields.
						buffer.AppendFormat(UIText.ChildCountFormat, childCount);
						buffer.AppendLine();
						anyWritten = true;
					}
				}
				if (nodeItem != null)
				{
					int allNodeCount = nodeItem.TraverseDescendants().Count();
					if (allNodeCount > 0)
					{
						buffer.AppendFormat(UIText.NodeCountFormat, allNodeCount);
						buffer.AppendLine();
						anyWritten = true;
					}
				}
			}
			// True when either count line was written, so the caller adds a separator.
			return anyWritten;
		}
		/// <summary>
		/// Only entry nodes whose Entry is found contribute. Each time is written only when it has
		/// a value, so false means no line was written.
		/// </summary>
		private bool WriteDateTime(StringBuilder buffer, INode node)
		{
			if (node.NodeType == NodeType.Entry)
			{
				EntryNode entryNode = node as EntryNode;
				if (entryNode != null)
				{
					Entry entry = this.repository.FindEntity<Entry>(entryNode.EntryId);
					if (entry != null)
					{
						DateTime? creationTime = entry.CreationTime;
						DateTime? modificationTime = entry.ModificationTime;
						bool anyWritten = false;
						if (creationTime != null)
						{
							buffer.AppendFormat(UIText.CreationTimeFormat, repository.UI.GetText(creationTime, false));
							buffer.AppendLine();
							anyWritten = true;
						}
						if (modificationTime != null)
						{
							buffer.AppendFormat(UIText.ModificationTimeFormat, repository.UI.GetText(modificationTime, false));
							buffer.AppendLine();
							anyWritten = true;
						}
						return anyWritten;
					}
				}
			}
			return false;
		}
		/// <summary>
		/// Writes one line only when the entry is read-only. All other cases write nothing and
		/// return false.
		/// </summary>
		private bool WriteReadOnly(StringBuilder buffer, INode node)
		{
			if (node.NodeType == NodeType.Entry)
			{
				EntryNode entryNode = node as EntryNode;
				if (entryNode != null)
				{
					Entry entry = this.repository.FindEntity<Entry>(entryNode.EntryId);
					if (entry != null)
					{
						if (entry.ReadOnly)
						{
							buffer.AppendLine(UIText.ReadOnly);
							return true;
						}
					}
				}
			}
			return false;
		}
        private void WriteNodeCount(StringBuilder buffer, INode node)
        {
            int totalNodeCount = NodeHelper.GetTotalNodeCount(repository, node);
            // A count of 1 writes nothing. A count of 3 writes CopyCountFormat with 3.
            if (totalNodeCount > 1)
            {
                buffer.AppendFormat(UIText.CopyCountFormat, totalNodeCount);
                buffer.AppendLine();
            }
        }
		private void UpdateLayout()
		{
			// Without a theme, the boxes keep their builder locations and Size is left unchanged.
			if (this.theme == null)
			{
				return;
			}
			backgroundBox.BorderColor = this.theme.NodeInfoWindowFrameColor;
			// Background uses the theme's window color with alpha 200.
			backgroundBox.BackgroundColor = Rgba32Color.FromRgba(this.theme.NodeInfoWindowColor, 200);
			foreach (TextBlockBoxBase item in this.textBlockBoxList)
			{
				item.TextColor = this.theme.TextColor;
			}

			//	Optimization: Suspend Size calculation.
			this.sizeChangingLockCounter.Lock();
			try
			{
				if (this.textBlockBoxList.Count > 0)
				{
					// A box the builder placed at (0, 16) lands at (4, 20). Size is the measured
					// size of the placed boxes plus (4, 4).
					Vector2I offset = new Vector2I(4, 4);
					foreach (TextBlockBoxBase item in this.textBlockBoxList)
					{
						item.Location = (this.textBlockBoxLocalLocations[item] + offset);
					}
					this.Size = (BoxHelper.MeasureSize(this.textBlockBoxList) + offset);
				}
				else
				{
					this.Size = Vector2I.Zero;
				}
			}
			finally
			{
				//	Optimization: Resume Size calculation.
				this.sizeChangingLockCounter.Unlock();
			}

			// Read after Size is set, so the background matches the widget's new size.
			Rectangle2I bounds = new Rectangle2I(this.BoundsField.Size);
			backgroundBox.Bounds = bounds;
		}

		private void TextLineSettings_FontChanged(object sender, EventArgs e)
		{
			this.uiNodeInfoTextUpdater.Execute();
			this.uiLayoutUpdater.Execute();
		}
		private void Repository_NodeUpdated(object sender, EntityEventArgs e)
		{
			// Runs for any node update, not just the current node, because the outline and copy
			// counts depend on other nodes.
			this.uiNodeInfoTextUpdater.Execute();
			this.uiLayoutUpdater.Execute();
		}
		private void Repository_NodeDeleted(object sender, EntityEventArgs e)
		{
			// Uses the property rather than the field, so the text and layout are rebuilt for the
			// new id.
			if (e.Id == this.currentNodeId)
			{
				this.CurrentNodeId = 0;
			}
		}
	}
}
