/*
 * Runs modal dialogs. The static entry points wrap a prefab, a prefab resource or an existing root
 * in a ModalInstance and queue it on the singleton. Each frame, Update moves every instance
 * through PreStart, TransitionOn, OnScreen, TransitionOff and Finished. Finished instances are
 * dropped, and the list is re-sorted by priority and creation order whenever it changed.
 * Prefab-based dialogs get a root built under the system object and destroyed at the end, while
 * screen modals keep the root they were given. The statics use s_instance, which Awake sets, so
 * Awake must run first.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class ModalSystem : MonoSingleton<ModalSystem>
{
	/// <summary>
	/// Sorting is ascending by this value, so Error modals come first in the list and Screen modals
	/// last.
	/// </summary>
	public enum ModalPriority
	{
		Error,
		Spinner,
		UserDialog,
		Screen,
	}

	public enum ModalState
	{
		Invalid,
		PreStart,
		TransitionOn,
		OnScreen,
		TransitionOff,
		Finished
	}

	/// <summary>
	/// Passed to every state's Enter and Exit: the parent for created dialog roots and the layer
	/// given to every object in a dialog.
	/// </summary>
	public class Context
	{
		public Context(GameObject root, int layer)
		{
			CreatedModalsRoot = root;
			Layer = layer;
		}

		public GameObject CreatedModalsRoot
		{
			get;
			private set;
		}

		public int Layer
		{
			get;
			private set;
		}
	}

	/// <summary>
	/// One dialog, driven by five state objects that Update walks in list order through an
	/// enumerator; dismissal is only a flag that the OnScreen state polls.
	/// </summary>
	private class ModalInstance : IClientModalInstance, IScreenModalInstance
	{
		public ModalState State
		{
			// Stays Invalid until the first Update has started the enumerator.
			get { return m_currentState != null ? m_currentState.Current.State : ModalState.Invalid; }
		}

		public Canvas Canvas
		{
			get { return m_canvas; }
		}

		public GameObject DialogRoot
		{
			get { return m_dialogRoot; }
		}

		public object ProvidedShowData { get; private set; }
		public object ProvidedDismissData { get; private set; }

		/// <summary>
		/// Left null, a transition counts as done at once, so that state is passed through in the
		/// same Update.
		/// </summary>
		public ITransitionInterface TransitionOnInterface { private get; set; }
		public ITransitionInterface TransitionOffInterface { private get; set; }

		public ModalPriority Priority { get; private set; }
		public long TimeCreated { get; private set; }

		/// <summary>
		/// No instantiate base is set, so the given root is never built or destroyed here, and
		/// there is no dismiss callback.
		/// </summary>
		public static ModalInstance CreateModalFromExistingRoot(GameObject dialogRoot, ModalPriority priority, object showData)
		{
			ModalInstance newModal = new ModalInstance();

			newModal.m_dialogRoot = dialogRoot;
			newModal.Priority = priority;
			newModal.ProvidedShowData = showData;

			return newModal;
		}

		public static ModalInstance CreateModalFromInstantiateBase(GameObject instantiateBase, ModalPriority priority, object showData, Action<IClientModalInstance> dismissDelegate)
		{
			ModalInstance newModal = new ModalInstance();

			newModal.m_instantiateBase = instantiateBase;
			newModal.Priority = priority;
			newModal.ProvidedShowData = showData;
			newModal.m_onDismissDelegate = dismissDelegate;

			return newModal;
		}

		public static ModalInstance CreateModalFromInstantiateBase(PrefabResource instantiateBase, ModalPriority priority, object showData, Action<IClientModalInstance> dismissDelegate)
		{
			ModalInstance newModal = new ModalInstance();

			newModal.m_instantiatePrefabResource = instantiateBase;
			newModal.Priority = priority;
			newModal.ProvidedShowData = showData;
			newModal.m_onDismissDelegate = dismissDelegate;

			return newModal;
		}

		/// <summary>
		/// Update calls Exit once ReadyToExit is true and then calls Enter on the next state in the
		/// list.
		/// </summary>
		private abstract class ModalInstanceState
		{
			public ModalInstanceState(ModalInstance instance)
			{
				m_instance = instance;
			}

			public abstract ModalState State
			{
				get;
			}

			public abstract bool ReadyToExit
			{
				get;
			}

			public virtual void Enter(ModalSystem.Context modalContext) { }
			public virtual void Exit(ModalSystem.Context modalContext) { }

			protected ModalInstance m_instance;
		}

		private class PreStartState : ModalInstanceState
		{
			public PreStartState(ModalInstance instance)
				: base(instance)
			{
			}

			public override ModalState State
			{
				get
				{
					return ModalState.PreStart;
				}
			}

			public override bool ReadyToExit
			{
				get
				{
					return true;
				}
			}

			/// <summary>
			/// Builds the root only for prefab-based dialogs that have none yet: an empty parent
			/// under the context root, holding the new instance and named after it. Layer and
			/// Canvas are set before the BindModalInstance broadcast, so receivers can already read
			/// Canvas. The broadcast does not fail when no component handles it.
			/// </summary>
			public override void Exit(ModalSystem.Context modalContext)
			{
				if (m_instance.GetModalShouldInstantiate() && m_instance.m_dialogRoot == null)
				{
					m_instance.m_dialogRoot = new GameObject();
					m_instance.m_dialogRoot.transform.parent = modalContext.CreatedModalsRoot.transform;

					// A GameObject base takes precedence; the factories only ever set one of the
					// two.
					GameObject instance = (m_instance.m_instantiateBase != null)
						? Instantiate(m_instance.m_instantiateBase) as GameObject
						: m_instance.m_instantiatePrefabResource.Instantiate(false);

					instance.transform.parent = m_instance.m_dialogRoot.transform;
					m_instance.m_dialogRoot.name = string.Format("ModalRoot ({0})", instance.name);
				}

				UnityHierarchyTraversal.DepthFirstAllEntities(m_instance.m_dialogRoot.transform, delegate(Transform t)
				{
					t.gameObject.layer = modalContext.Layer;
				});

				m_instance.m_canvas = m_instance.m_dialogRoot.GetComponentInChildren<Canvas>();
				m_instance.m_dialogRoot.BroadcastMessage(c_bindModalDataMethodName, m_instance, SendMessageOptions.DontRequireReceiver);
			}
		}

		private class TransitionState : ModalInstanceState
		{
			public TransitionState(ModalInstance instance, bool transitionOn)
				: base(instance)
			{
				m_transitionOn = transitionOn;
			}

			public override ModalState State
			{
				get
				{
					return m_transitionOn ? ModalState.TransitionOn : ModalState.TransitionOff;
				}
			}

			public override bool ReadyToExit
			{
				get
				{
					// Polled on every Update, so the state holds across as many frames as IsDone
					// stays false.
					return (GetTransitionFromInstance() == null) || (GetTransitionFromInstance().IsDone());
				}
			}

			public override void Enter(ModalSystem.Context modalContext)
			{
				if (GetTransitionFromInstance() != null)
				{
					GetTransitionFromInstance().BeginTransition();
				}
			}

			private ITransitionInterface GetTransitionFromInstance()
			{
				return m_transitionOn ? m_instance.TransitionOnInterface : m_instance.TransitionOffInterface;
			}

			private bool m_transitionOn;
		}

		private class OnScreenState : ModalInstanceState
		{
			public OnScreenState(ModalInstance instance)
				: base(instance)
			{
			}

			public override ModalState State
			{
				get
				{
					return ModalState.OnScreen;
				}
			}

			public override bool ReadyToExit
			{
				get
				{
					// Set by Dismiss; a Dismiss made earlier, e.g. during TransitionOn, ends
					// OnScreen in the same Update that reaches it.
					return m_instance.m_dismissRequested;
				}
			}
		}

		private class FinishedState : ModalInstanceState
		{
			public FinishedState(ModalInstance instance)
				: base(instance)
			{
			}

			public override ModalState State
			{
				get
				{
					return ModalState.Finished;
				}
			}

			public override bool ReadyToExit
			{
				get
				{
					// Never true, which is what stops the while loop in Update at the last state.
					return false;
				}
			}

			/// <summary>
			/// Destroys only roots this instance built, so a screen modal's root stays. The
			/// callback then gets the instance, whose ProvidedDismissData holds the Dismiss
			/// argument.
			/// </summary>
			public override void Enter(ModalSystem.Context modalContext)
			{
				if (m_instance.GetModalShouldInstantiate())
				{
					Destroy(m_instance.m_dialogRoot);
					m_instance.m_dialogRoot = null;
				}

				if (m_instance.m_onDismissDelegate != null)
				{
					m_instance.m_onDismissDelegate(m_instance);
				}
			}
		}

		private bool GetModalShouldInstantiate()
		{
			return (m_instantiateBase != null) || (m_instantiatePrefabResource != null);
		}

		private ModalInstance()
		{
			m_states.Add(new PreStartState(this));
			m_states.Add(new TransitionState(this, true));
			m_states.Add(new OnScreenState(this));
			m_states.Add(new TransitionState(this, false));
			m_states.Add(new FinishedState(this));

			// Creation ticks break priority ties, so dialogs of equal priority keep the order they
			// were created in; two made within one tick get the next tick.
			TimeCreated = s_lastTimeCreated = Math.Max(DateTime.UtcNow.Ticks, s_lastTimeCreated + 1);
		}

		/// <summary>
		/// One call can cross several states: with no transitions and a pending dismiss, the first
		/// call goes through PreStart, TransitionOn, OnScreen and TransitionOff, then stops in
		/// Finished.
		/// </summary>
		public void Update(Context context)
		{
			if (m_currentState == null)
			{
				m_currentState = m_states.GetEnumerator();
				m_currentState.MoveNext();

				m_currentState.Current.Enter(context);
			}

			while (m_currentState.Current.ReadyToExit)
			{
				m_currentState.Current.Exit(context);

				bool moveNext = m_currentState.MoveNext();
				if (moveNext)
				{
					m_currentState.Current.Enter(context);
				}
				else
				{
					// If this breaks there is a problem.
					// There should always be at least 2 states - one that exits immediately and one that never exits
				}
			}
		}

		/// <summary>
		/// Only records the request; nothing happens until the next Update of the instance.
		/// </summary>
		public void Dismiss(object dismissData)
		{
			m_dismissRequested = true;
			ProvidedDismissData = dismissData;
		}

		private GameObject m_instantiateBase = null;
		private PrefabResource m_instantiatePrefabResource = null;
		private GameObject m_dialogRoot = null;
		private Canvas m_canvas = null;

		private bool m_dismissRequested = false;

		private List<ModalInstanceState> m_states = new List<ModalInstanceState>(5);

		private Action<IClientModalInstance> m_onDismissDelegate;

		private IEnumerator<ModalInstanceState> m_currentState = null;

		private const string c_bindModalDataMethodName = "BindModalInstance";

		private static long s_lastTimeCreated = 0;
	}

	/// <summary>
	/// The dialog is not built here; its root appears on the next ModalSystem Update, when PreStart
	/// exits.
	/// </summary>
	public static IClientModalInstance ShowModalDialog(GameObject instantiateBase, ModalPriority priority, object showData, Action<IClientModalInstance> dismissDelegate)
	{
		ModalInstance newModal = ModalInstance.CreateModalFromInstantiateBase(instantiateBase, priority, showData, dismissDelegate);
		s_instance.AddModalInstance(newModal);

		return newModal;
	}

	public static IClientModalInstance ShowModalDialog(PrefabResource instantiateBase, ModalPriority priority, object showData, Action<IClientModalInstance> dismissDelegate)
	{
		ModalInstance newModal = ModalInstance.CreateModalFromInstantiateBase(instantiateBase, priority, showData, dismissDelegate);
		s_instance.AddModalInstance(newModal);

		return newModal;
	}

	public static IClientModalInstance MakeScreenModal(GameObject dialogRoot, ModalPriority priority, object showData)
	{
		ModalInstance newModal = ModalInstance.CreateModalFromExistingRoot(dialogRoot, priority, showData);
		s_instance.AddModalInstance(newModal);

		return newModal;
	}

	/// <summary>
	/// Dismiss data is always null on this path.
	/// </summary>
	public static void DismissModal(IClientModalInstance modalInstance)
	{
		s_instance.DismissModalInstance(modalInstance);
	}

	/// <summary>
	/// Also adds an InputBlocker child with a kinematic body and a flat 5000 by 5000 box collider
	/// on the modal layer.
	/// </summary>
	private void Awake()
	{
		int bitCount = 0;
		uint bitMask = 1u << gameObject.layer;
		while (bitMask != 0)
		{
			bitMask >>= 1;
			++bitCount;
		}

		// The mask is the system object's own layer. The layer number is the highest set bit of the
		// mask; the loop counts bits by shifting right until the mask is empty.
		m_context = new Context(gameObject, bitCount - 1);

		m_inputBlocker = new GameObject("InputBlocker");
		m_inputBlocker.AddComponent<Rigidbody>().isKinematic = true;
		m_inputBlocker.AddComponent<BoxCollider>().size = new Vector3(5000, 5000, 0);
		m_inputBlocker.transform.parent = transform;
		m_inputBlocker.layer = m_context.Layer;

		s_instance = this;
	}

	/// <summary>
	/// The loop rereads Count, so a modal shown from a dismiss callback during the loop is added
	/// and updated in the same frame. Instances that reached Finished are dropped right after their
	/// callback ran. Sorting happens only when something was added or removed.
	/// </summary>
	private void Update()
	{
		for (int i = 0; i < m_modalInstances.Count; ++i)
		{
			m_modalInstances[i].Update(m_context);
		}

		int removeCount = m_modalInstances.RemoveAll(m_removePredicate);
		m_modalsDirty |= removeCount > 0;

		if (m_modalsDirty)
		{
			if (m_modalInstances.Count > 0)
			{
				m_modalInstances.Sort(m_sortPredicate);

				// Readjust..
				AddModalDepth(m_modalInstances[0], 1);

				int lastIndex = -1;

				for (int i = 1; i < m_modalInstances.Count; ++i)
				{
					lastIndex = ReduceModalDepth(m_modalInstances[i], lastIndex);
				}
			}

			m_modalsDirty = false;
		}
	}

	private void AddModalInstance(ModalInstance newInstance)
	{
		m_modalInstances.Add(newInstance);
		m_modalsDirty = true;
	}

	private int AddModalDepth(ModalInstance modal, int start)
	{
		return 0;
	}

	private int ReduceModalDepth(ModalInstance modal, int start)
	{
		return 0;
	}

	/// <summary>
	/// Matches by reference. An instance not in the list is ignored, and repeating the call only
	/// sets the flag again.
	/// </summary>
	private void DismissModalInstance(IClientModalInstance instance)
	{
		for (int i = 0; i < m_modalInstances.Count; i++)
		{
			if (m_modalInstances[i] == instance)
			{
				m_modalInstances[i].Dismiss(null);
			}
		}
	}

	/// <summary>
	/// Dismisses every instance sharing that root, not only the first.
	/// </summary>
	private void ClearModalStatus(GameObject dialogRoot)
	{
		for (int i = 0; i < m_modalInstances.Count; i++)
		{
			if (m_modalInstances[i].DialogRoot == dialogRoot)
			{
				m_modalInstances[i].Dismiss(null);
			}
		}
	}

	/// <summary>
	/// Priority first, then creation ticks: two UserDialog modals keep their creation order, and an
	/// Error modal sorts ahead of both whenever it was created.
	/// </summary>
	private Comparison<ModalInstance> m_sortPredicate = delegate(ModalInstance modal1, ModalInstance modal2)
	{
		int result = modal1.Priority.CompareTo(modal2.Priority);
		return (result != 0) ? result : modal1.TimeCreated.CompareTo(modal2.TimeCreated);
	};

	private Predicate<ModalInstance> m_removePredicate = delegate(ModalInstance modal)
	{
		return modal.State == ModalState.Finished;
	};

	private List<ModalInstance> m_modalInstances = new List<ModalInstance>();
	private GameObject m_inputBlocker;
	private Context m_context;
	private bool m_modalsDirty;

	private static ModalSystem s_instance;
}
