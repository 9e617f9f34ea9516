/*
 * Builds the trigger tree for the current mod: a "default" catalog plus one catalog per distinct
 * trigger Catalog, each holding one node per trigger, and recycles nodes through two pools.
 * UpdateData initialises the tree and pools on first use, batches its changes between BeginUpdate
 * and EndUpdate, validates each trigger it lists, and selects the node whose key equals
 * selectTriggerID or else the first root node. Clear returns every catalog and trigger node to its
 * pool, optionally resetting each trigger's filter, and GetCatalogNode and GetSubNode draw from
 * those pools before allocating.
 */
using System;
using System.Collections.Generic;
using Custom;
using Custom.Distribution;
using UIWidgets;
using UnityEngine;
using UnityEngine.Serialization;

public class TreeViewTriggerData : MonoBehaviour
{
	[SerializeField]
	[FormerlySerializedAs("tree")]
	protected TreeViewTrigger TreeView;

	private ObservableList<TreeNode<ITreeViewTriggerItem>> Nodes;

	//我才发现假满的时候Clear之后TreeNode会被缓存下来，所以尽量都缓存起来，防止GC
	private Stack<TreeNode<ITreeViewTriggerItem>> CatalogNodePool;
	private Stack<TreeNode<ITreeViewTriggerItem>> SubNodePool;
	public void UpdateData(string selectTriggerID)
	{
		if (TreeView.Nodes == null)
		{
			TreeView.Init();
			Nodes = new ObservableList<TreeNode<ITreeViewTriggerItem>>();
			TreeView.Nodes = Nodes;

			CatalogNodePool = new Stack<TreeNode<ITreeViewTriggerItem>>();
			SubNodePool = new Stack<TreeNode<ITreeViewTriggerItem>>();
		}
		TreeView.Nodes.BeginUpdate();
		var trigger = TriggerModel.Instance.GetAllTriggers();

		TreeNode<ITreeViewTriggerItem> selectNode = null;
		using (DictionaryPool<string, int>.Block(out var catalogIndex))
		{
			// The default catalog is added first even when no trigger exists; triggers whose
			// Catalog is "default" join it through catalogIndex.
			var catalogNode = GetCatalogNode(new TreeViewTriggerCatalog("default", true,ModManager.CurModID!=0));
			catalogIndex["default"] = Nodes.Count;
			Nodes.Add(catalogNode);
			
			catalogNode.Nodes.BeginUpdate();
			foreach(var item in trigger)
			{
				if (item.Value.ModID != ModManager.CurModID)
					continue;

				item.Value.Validate();
				
				TreeNode<ITreeViewTriggerItem> tmpCatalogNode;
				if (!catalogIndex.TryGetValue(item.Value.Catalog,out var index))
				{
					// The position is taken as Nodes.Count just before Add, so it matches the new
					// catalog's place in the list while the loop runs; the comparison is attached
					// only after the loop.
					catalogIndex[item.Value.Catalog] = Nodes.Count;
					tmpCatalogNode = GetCatalogNode(new TreeViewTriggerCatalog(item.Value.Catalog, false,item.Value.ModID!=0));
					tmpCatalogNode.Nodes.BeginUpdate();
					Nodes.Add(tmpCatalogNode);
				}
				else
				{
					tmpCatalogNode = Nodes[index];
				}
				var subNode = GetSubNode(new TreeViewTriggerItem(item.Key, item.Value.TriggerName));
				tmpCatalogNode.Nodes.Add(subNode);

				if (item.Key == selectTriggerID)
				{
					selectNode = subNode;
				}
			}
		}
		
		Nodes.Comparison = TreeViewTrigger.comparison;

		// Each catalog's child list was opened with BeginUpdate when it was created, so every one
		// is closed here before the root list.
		foreach (var catalog in TreeView.Nodes)
		{
			catalog.Nodes.EndUpdate();
		}
		TreeView.Nodes.EndUpdate();
		if (selectNode != null)
		{
			TreeView.ScrollToAnimated(selectNode);
			TreeView.SelectNode(selectNode);
		}
		else
		{
			TreeView.SelectNode(Nodes[0]);//选中触发器  目录
		}
	}

	/// <summary>
	/// UpdateData itself never empties Nodes; this is what hands its nodes back to the pools.
	/// </summary>
	public void Clear(bool resetTriggerFilter)
	{
		TreeView.Nodes.BeginUpdate();
		foreach (var catalogNode in Nodes)
		{
			foreach (var subNode in catalogNode.Nodes)
			{
				if (resetTriggerFilter)
				{
					var trigger = TriggerModel.Instance.GetTrigger((subNode.Item as TreeViewTriggerItem).ID);
					trigger.ResetFilter();
				}
				
				SubNodePool.Push(subNode);
			}
			catalogNode.Nodes.Clear();
			CatalogNodePool.Push(catalogNode);
		}
		TreeView.Clear();
		TreeView.Nodes.EndUpdate();
	}

	private TreeNode<ITreeViewTriggerItem> GetCatalogNode(ITreeViewTriggerItem item)
	{
		if (CatalogNodePool.Count > 0)
		{
			var node = CatalogNodePool.Pop();
			node.PauseObservation = true;
			node.Item = item;
			node.IsVisible = true;
			node.IsExpanded = false;
			node.PauseObservation = false;
			return node;
		}
		// New catalog nodes get an empty child list sharing the tree comparison; pooled ones keep
		// theirs, which Clear emptied.
		var newNode = new TreeNode<ITreeViewTriggerItem>(item);
		newNode.Nodes = new ObservableList<TreeNode<ITreeViewTriggerItem>>();
		newNode.Nodes.Comparison = TreeViewTrigger.comparison;
		return newNode;
	}

	private TreeNode<ITreeViewTriggerItem> GetSubNode(ITreeViewTriggerItem item)
	{
		if (SubNodePool.Count > 0)
		{
			var node = SubNodePool.Pop();
			node.PauseObservation = true;
			node.Item = item;
			node.IsVisible = true;
			node.PauseObservation = false;
			return node;
		}
		// Trigger nodes get no child list, so they stay leaves.
		var newNode = new TreeNode<ITreeViewTriggerItem>(item);
		return newNode;
	}
	
}
