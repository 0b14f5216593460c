// Stand-in for the TouchScript plug-in's layers (plug-in not rebuilt): LayerManager.Instance keeps the
// touch layers added to it (a StandardLayer is a camera's layer); gestures here get input directly.
using System.Collections.Generic;
using TouchScript.Layers;
using UnityEngine;

namespace TouchScript.Layers
{
	public class TouchLayer : MonoBehaviour { }

	public class StandardLayer : TouchLayer { }
}

namespace TouchScript
{
	public sealed class LayerManager
	{
		static readonly LayerManager s_instance = new LayerManager();
		readonly List<TouchLayer> m_layers = new List<TouchLayer>();

		public static LayerManager Instance => s_instance;

		// Adds the layer unless it is already there; true when added.
		public bool AddLayer(TouchLayer layer)
		{
			if (m_layers.Contains(layer)) return false;
			m_layers.Add(layer);
			return true;
		}
	}
}

// The game imports these namespaces but uses none of their types.
namespace TouchScript.Hit { static class NamespaceOnly { } }
namespace TouchScript.Behaviors { static class NamespaceOnly { } }
