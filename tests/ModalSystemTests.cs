/*
 * Tests ModalSystem with a probe dialog whose transitions the test finishes by hand. ModalProbe,
 * on the Pools/Dialog prefab, keeps the modal instance it is bound to and serves as both its on
 * and off transition. Each BeginTransition clears Done, so the test must set it again to end each
 * transition. ModalSystemTests adds a ModalSystem on layer 5 and shows dialogs, a screen modal of
 * a caller's panel and a MessageBox. It then checks their states, layers, finish order, dismissal
 * callbacks and which roots are destroyed.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The dialog of Pools/Dialog: takes the modal instance it is bound to and plays both transitions.
public class ModalProbe : MonoBehaviour, ITransitionInterface
{
    /// <summary>
    /// Modal is set when the probe is bound, Begun counts started transitions, and Done is set by
    /// the test to end the current one.
    /// </summary>
    public IScreenModalInstance Modal;
    public int Begun;
    public bool Done;

    private void BindModalInstance(IScreenModalInstance modal)
    {
        Modal = modal;
        modal.TransitionOnInterface = this;
        // Registering as both transitions lets one Done flag drive the dialog on and off.
        modal.TransitionOffInterface = this;
    }

    public void BeginTransition()
    {
        Begun++;
        // Clearing Done means every new transition waits until the test sets it again.
        Done = false;
    }

    public bool IsDone()
    {
        return Done;
    }
}

// Modal dialogs run by a ModalSystem in the scene.
public class ModalSystemTests : PlayerTest
{
    private readonly ModalSystem m_system;

    public ModalSystemTests()
    {
        GameObject modals = new GameObject("Modals");
        // Layer 5 on the system; the test expects the input blocker and every dialog to end up on
        // this same layer.
        modals.layer = 5;
        m_system = modals.AddComponent<ModalSystem>();
    }

    private int ModalLayer
    {
        // The layer the system gives modal content, read from its InputBlocker child.
        get { return m_system.transform.FindChild("InputBlocker").gameObject.layer; }
    }

    [Fact]
    public void DialogIsBuiltBoundTransitionedAndDestroyedOnDismiss()
    {
        List<IClientModalInstance> dismissed = new List<IClientModalInstance>();
        IClientModalInstance modal = ModalSystem.ShowModalDialog((GameObject)Resources.Load("Pools/Dialog"), ModalSystem.ModalPriority.UserDialog, "hello", dismissed.Add);
        // The dialog isn't built until the next frame, so the state starts as Invalid.
        Assert.Equal(ModalSystem.ModalState.Invalid, modal.State);

        Frames(1);
        ModalProbe probe = m_system.gameObject.GetComponentInChildren<ModalProbe>();
        Transform root = probe.transform.parent;
        Assert.Equal("ModalRoot (Dialog(Clone))", root.name);
        Assert.Same(m_system.transform, root.parent);
        Assert.Same(modal, probe.Modal);
        Assert.Equal("hello", probe.Modal.ProvidedShowData);
        // The dialog and its children are moved to the modal layer.
        Assert.Equal(ModalLayer, probe.transform.FindChild("Button").gameObject.layer);
        Assert.Equal(ModalLayer, root.gameObject.layer);
        Assert.Equal(5, ModalLayer);
        Assert.Equal(ModalSystem.ModalState.TransitionOn, modal.State);

        probe.Done = true;
        Frames(2);
        // Once the probe reports done, two frames bring the dialog on screen.
        Assert.Equal(ModalSystem.ModalState.OnScreen, modal.State);

        ModalSystem.DismissModal(modal);
        Frames(1);
        Assert.Equal(ModalSystem.ModalState.TransitionOff, modal.State);
        // Begun is 2 because both the on and off transitions have started, and the callback still
        // waits for the off transition to end.
        Assert.Equal(2, probe.Begun);
        Assert.Empty(dismissed);

        probe.Done = true;
        Frames(1);
        Assert.Equal(ModalSystem.ModalState.Finished, modal.State);
        // Finishing the off transition destroys the dialog's root and calls the dismissal callback
        // once.
        Assert.False(root);
        Assert.Equal(new[] { modal }, dismissed);
    }

    [Fact]
    public void DialogsFinishInPriorityThenCreationOrderAndCallerRootsAreKept()
    {
        // The bullet prefab has no probe, so these dialogs have no transitions to wait for.
        GameObject bare = (GameObject)Resources.Load("Pools/Bullet");
        List<string> order = new List<string>();
        List<IClientModalInstance> modals = new List<IClientModalInstance>();
        foreach (ModalSystem.ModalPriority priority in new[] { ModalSystem.ModalPriority.Screen, ModalSystem.ModalPriority.UserDialog,
            ModalSystem.ModalPriority.Error, ModalSystem.ModalPriority.UserDialog })
        {
            string name = priority + " " + modals.Count;
            modals.Add(ModalSystem.ShowModalDialog(bare, priority, null, m => order.Add(name)));
        }
        GameObject panel = new GameObject("Panel");
        new GameObject("Label").transform.parent = panel.transform;
        // A screen modal wraps a panel the caller built; its child is moved to the modal layer
        // too.
        IClientModalInstance screen = ModalSystem.MakeScreenModal(panel, ModalSystem.ModalPriority.Error, null);

        Frames(1);
        Assert.Equal(ModalLayer, panel.transform.FindChild("Label").gameObject.layer);
        Assert.Equal(5, m_system.transform.childCount);
        modals.ForEach(ModalSystem.DismissModal);
        ModalSystem.DismissModal(screen);
        Frames(1);
        // Callbacks run in priority order, Error before UserDialog before Screen, and dialogs of
        // equal priority keep their creation order.
        Assert.Equal(new[] { "Error 2", "UserDialog 1", "UserDialog 3", "Screen 0" }, order);
        Assert.Equal(ModalSystem.ModalState.Finished, screen.State);
        // The caller's panel survives dismissal, while the roots the system made are removed.
        Assert.True(panel);
        Assert.Equal(1, m_system.transform.childCount);
    }

    [Fact]
    public void MessageBoxShowsItsDataAndDismissesFromItsButton()
    {
        GameObject prefab = (GameObject)Resources.Load("Pools/MessageBox");
        MessageBox.MessageBoxData data = new MessageBox.MessageBoxData();
        data.Title = "Oops";
        // Shown through a PrefabResource; its title comes from the MessageBoxData.
        IClientModalInstance modal = ModalSystem.ShowModalDialog(new PrefabResource(prefab), ModalSystem.ModalPriority.Error, data, null);

        Frames(1);
        MessageBox box = m_system.gameObject.GetComponentInChildren<MessageBox>();
        Assert.Equal("Oops", box.transform.FindChild("Title").GetComponent<Text>().text);
        Assert.Equal("id_error_body", box.transform.FindChild("Body").GetComponent<Text>().text);
        Assert.Equal(ModalSystem.ModalState.OnScreen, modal.State);

        // RequireReceiver makes the send fail unless some component handles OnDismissClicked.
        box.gameObject.SendMessage("OnDismissClicked", null, SendMessageOptions.RequireReceiver);
        Frames(1);
        Assert.Equal(ModalSystem.ModalState.Finished, modal.State);
        // The dismissed box finishes within one frame and its object is destroyed.
        Assert.False(box);
    }
}
