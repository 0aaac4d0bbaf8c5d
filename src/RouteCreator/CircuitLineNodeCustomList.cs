using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
namespace RouteCreator
{
    /// <summary>
    /// Holds the static nodes that will be used to create the track
    /// </summary>
    public class CircuitLineNodeCustomList<T> : ICustomArrayProvidable<T>, IEnumerable<T> where T : INodeType
    {
					/// <summary>
					/// Wraps the node list. Every mutating call sets the dirty flag,
					/// so the cached path arrays are rebuilt lazily on the next read.
					/// </summary>
					public List<T> _list { get; private set; }
					private int _nodeCount;
					private bool _isDirty;
					private FreeRouteNode.Settings[] _freeRouteNodeSettings;
					/// Controls the nodes that can be manually moved during edit
					private Transform[] _controlPath;
					/// Dictates the track draw and the nodes that will be used to translate the players
					private Transform[] _lineRendererPath;

					public int nodeCount {
							get { return _nodeCount; }
					}

					public bool IsPartOfLineRenderPath { get; }

					/// <summary>
					/// Initializes a node list
					/// </summary>
					public CircuitLineNodeCustomList()
					{
							_list = new List<T>();
							// The list is empty at this point, so the control path starts as a
							// zero-length array.
							_controlPath = new Transform[_list.Where(node => node.IsPartOfLineRenderPath).Count()];
					}

					/// <summary>
					/// Initializes a node list with an argument list
					/// </summary>
					/// <param name="listArgument">List argument.</param>
					public CircuitLineNodeCustomList(List<T> listArgument)
					{
							_list = listArgument;
							_isDirty = true;
							UpdateNodeCount();
					}

					/// <summary>
					/// Updates the node count.
					/// </summary>
					private void UpdateNodeCount()
					{
							// nodeCount is a cached copy, refreshed by every call that changes the list.
							_nodeCount = _list.Count();
					}
					/// <summary>
					/// Adds a node to the list.
					/// </summary>
					/// <param name="item">Item.</param>
					public void Add(T item)
					{
							_list.Add(item);
							_isDirty = true;
							UpdateNodeCount();
					}
					/// <summary>
					/// Removes a node from the list.
					/// </summary>
					/// <param name="item">Item.</param>
					public void Remove(T item)
					{
							item.OnNodeToRendererPathEvent -= SetDirty;
							_list.Remove(item);
							_isDirty = true;
							UpdateNodeCount();
					}

					public void RemoveAt(int i)
					{
							_list[i].OnNodeToRendererPathEvent -= SetDirty;
							_list.RemoveAt(i);
							_isDirty = true;
							UpdateNodeCount();
					}
					/// <summary>
					/// Contains the specified item.
					/// </summary>
					/// <param name="item">Item.</param>
					public bool Contains(T item)
					{
							return _list.Contains(item);
					}
					/// <summary>
					/// All controled nodes in the custom list
					/// </summary>
					public int Count()
					{
							return _list.Count;
					}

					public T this[int index]
					{
							get { return _list[index]; }
							set { _list[index] = value; _isDirty = true; }
					}
					/// <summary>
					/// deletes the custom list.
					/// </summary>
					public void Clear()
					{
							_list.Clear();
							_isDirty = true;
							UpdateNodeCount();
					}
					/// <summary>
					/// Replaces all nodes in the custom list
					/// </summary>
					/// <param name="list">List.</param>
					public void Update(List<T> list)
					{
							_list = list;
							_isDirty = true;
							UpdateNodeCount();
					}

		/// <summary>
		/// Predicate of the node list functions.
		/// </summary>
		/// <param name="predicate">Predicate.</param>
		public void RemoveAll(Predicate<T> predicate)
					{
							_list.RemoveAll(predicate);
							_isDirty = true;
							UpdateNodeCount();
					}
					/// <summary>
					/// Find and return the specified predicate.
					/// </summary>
					/// <returns>The find.</returns>
					/// <param name="predicate">Predicate.</param>
					public T Find(Predicate<T> predicate)
					{
							return _list.Find(predicate);
					}

		/// <summary>
		/// Insert an element in specific place of the list
		/// </summary>
		/// <param name="index">Index.</param>
		/// <param name="item">Item.</param>
		public void Insert(int index, T item)
					{
							// Inserted nodes subscribe to their path event so that a later change
							// to them marks the cached arrays as stale.
							item.OnNodeToRendererPathEvent += SetDirty;
							_list.Insert(index, item);
							_isDirty = true;
							UpdateNodeCount();
					}

		/// <summary>
		/// Does something for each of the nodes
		/// </summary>
		/// <param name="action">Action.</param>
		public void ForEach(Action<T> action)
					{
							_list.ForEach(action);
					}

		/// <summary>
		/// Check if there are nodes inserted in the line
		/// </summary>
		/// <returns><c>true</c>, if inserted was nodesed, <c>false</c> otherwise.</returns>
		public bool NodesInserted()
					{
							return _list.Where(node => node.IsPartOfLineRenderPath == false).Count() > 0;
					}

					public void SetDirty()
					{
							_isDirty = true;
					}

					private void UpdateArrays()
					{
							// The control path holds every node, while the line-renderer path
							// holds only nodes that are part of the render path, both in list
							// order.
							_controlPath = _list.Select(node => node.Transform).ToArray();
							_lineRendererPath = _list.Where(node => node.IsPartOfLineRenderPath == true).Select(node => node.Transform).ToArray();
					}

					private Transform[] GetControlPath()
					{
							if (_isDirty)
							{
									UpdateArrays();
									_isDirty = false;
							}
							return _controlPath;
					}

					public Transform[] ControlPath
					{
							get { return GetControlPath(); }
					}

					private Transform[] GetLineRendererPath()
					{
							if (_isDirty)
							{
									UpdateArrays();
									_isDirty = false;
							}
							return _lineRendererPath;
					}

					public Transform[] LineRendererPath
					{
							get { return GetLineRendererPath(); }
					}

					public IEnumerator<T> GetEnumerator()
					{
							return _list.GetEnumerator();
					}

					IEnumerator IEnumerable.GetEnumerator()
					{
							return GetEnumerator();
					}

					/// <summary>
					/// Serializes the nodes
					/// </summary>
					public List<Settings> SettingsList()
					{
							if (_isDirty)
							{
									UpdateArrays();
									_isDirty = false;
							}
							return _list.Select(item => item.Settings).ToList();
					}
    }
}
