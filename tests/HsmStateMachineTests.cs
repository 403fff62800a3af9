/*
 * Runs a state machine built from the Hsm/Machine prefab, with the logic classes declared here,
 * and checks transitions, messages, exit requests, static state, pausing, stop and reset. The
 * logic writes lines into the static Calls list, and the tests read it back in order.
 * HsmLoaderTests writes into the same list, so both test classes clear it in their constructors.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// State logic named by the assets under Resources/Hsm: each records what reaches it.
public class HsmOwner : MonoBehaviour
{
}

/// <summary>
/// The tests expect Owner to be the instantiated machine, logged as Machine(Clone). Returning true
/// marks any message that reaches the root as handled.
/// </summary>
public class HsmRoot : HSM.State<HsmOwner>
{
    public override void StateEnter()
    {
        HsmStateMachineTests.Calls.Add("Root enter " + Owner.name);
    }

    public override bool StateExit()
    {
        HsmStateMachineTests.Calls.Add("Root exit");
        return true;
    }

    public override bool OnHandleMessage(string msg, object data)
    {
        HsmStateMachineTests.Calls.Add("Root got " + msg);
        return true;
    }
}

public class HsmWork : HSMStateBehaviour
{
    public int Updates, Fixed, Late;

    public override void StateLoaded()
    {
        HsmStateMachineTests.Calls.Add("Work loaded");
    }

    public override void StateEnter()
    {
        // In the Machine asset speed reads 3. With no usable key the fallback 0 is logged, as in
        // the flow test.
        HsmStateMachineTests.Calls.Add("Work enter " + GetStaticStateSafe("speed", 0));
    }

    public override void StateUpdate()
    {
        if (++Updates == 2)
        {
            // The second update asks for the Done exit, which starts the first transition in the
            // tests.
            Finish();
        }
    }

    public override void StateFixedUpdate()
    {
        Fixed++;
    }

    public override void StateLateUpdate()
    {
        Late++;
    }

    public override bool StateExit()
    {
        HsmStateMachineTests.Calls.Add("Work exit");
        return true;
    }

    public bool Finish()
    {
        return StateRequestExit("Done", "payload");
    }

    /// <summary>
    /// These wrappers let the tests call the static state readers. The string form answers none for
    /// a missing key instead of calling GetStaticState.
    /// </summary>
    public T Read<T>(string key, T fallback)
    {
        return GetStaticStateSafe(key, fallback);
    }

    public string Read(string key)
    {
        return HasStaticStateKey(key) ? GetStaticState(key) : "none";
    }
}

public class HsmRest : HSMStateBehaviour
{
    public override void StateEnter()
    {
        HsmStateMachineTests.Calls.Add("Rest enter " + GetBoundState().EntryData[0]);
    }

    public override bool OnHandleMessage(string msg, object data)
    {
        // Only finish is taken, and only when exit 0 is accepted. && keeps any other message from
        // requesting an exit.
        return msg == "finish" && StateRequestExit(0);
    }
}

public class HsmStateMachineTests : PlayerTest
{
    public static readonly List<string> Calls = new List<string>();

    public HsmStateMachineTests()
    {
        // xUnit makes a new instance for each test, so this resets the shared log and any group
        // pauses left by an earlier test.
        Calls.Clear();
        HSMStateMachine.PauseStateMachineGroups = 0;
    }

    private static HSMStateMachine StartMachine()
    {
        GameObject machine = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("Hsm/Machine"));
        // One frame lets the root and its first child enter before the first assertions run.
        Frames(1);
        return machine.GetComponent<HSMStateMachine>();
    }

    private static IHSMState Child(IHSMState parent, string name)
    {
        return parent.InnerStates.Find(s => s.name == name);
    }

    [Fact]
    public void MachineRunsLogicThroughEntryAndExitLinksUntilTheRootExits()
    {
        HSMStateMachine machine = StartMachine();
        HsmWork work = machine.transform.FindChild("Work").GetComponent<HsmWork>();
        Assert.Equal(new[] { "Root enter Machine(Clone)", "Work loaded", "Work enter 3" }, Calls);
        Assert.True(work.gameObject.activeSelf);
        Assert.Equal(new[] { 1, 1, 1 }, new[] { work.Updates, work.Fixed, work.Late });

        // The second update asks for "Done", which links to Rest with the exit data.
        // Fixed updates skip a state whose exit is pending.
        Frames(2);
        Assert.Equal(2, work.Fixed);
        Assert.Contains("Work exit", Calls);
        Assert.Contains("Rest enter payload", Calls);
        Assert.False(work.gameObject.activeSelf);
        GameObject restLogic = machine.transform.FindChild("HsmRest").gameObject;
        Assert.True(restLogic.activeSelf);

        // Messages reach the deepest active state first; the root's logic answers what is left.
        Assert.True(machine.Root.ProcessMessage("hello", null));
        // Rest does not take hello, so it falls through to the root. Rest takes finish, so the
        // root never logs it.
        Assert.True(machine.Root.ProcessMessage("finish", null));
        Assert.Contains("Root got hello", Calls);
        Assert.DoesNotContain("Root got finish", Calls);

        // Rest's exit links to the root's own GUID, so the whole machine exits.
        Frames(1);
        Assert.Equal("Root exit", Calls[Calls.Count - 1]);
        Assert.Equal(InnerState.Inactive, machine.Root.InnerState);
        Assert.Empty(machine.Root.ActiveStates);
        // Unity's bool conversion is false for a destroyed object, so Rest's logic is destroyed
        // here, not just switched off.
        Assert.False(restLogic);
    }

    [Fact]
    public void RequestExitRefusesBadOrInactiveExitsAndFollowsExitPriority()
    {
        HSMStateMachine machine = StartMachine();
        IHSMState work = machine.Root.ActiveStates[0];

        // Indices -1 and 2 are refused, and so is an unknown name, which also logs an error. Rest
        // is not active, so it may not request an exit at all.
        Assert.False(work.RequestExit(-1));
        Assert.False(work.RequestExit(2));
        Assert.False(work.RequestExit("Nope"));
        Assert.Contains("[HSM CODE ERROR] Invalid exit \"Nope\" requested by state \"Work\"", Log);
        Assert.False(Child(machine.Root, "Rest").RequestExit(0));

        // Work ranks Urgent above Done: a pending Done gives way to Urgent, never the other way round.
        Assert.True(work.RequestExit("Done"));
        Assert.True(work.RequestExit("Urgent"));
        Assert.False(work.RequestExit("Done"));
        Frames(1);
        IHSMState plain = Child(machine.Root, "Plain");
        Assert.Equal(new[] { plain }, machine.Root.ActiveStates);
        Assert.Equal(InnerState.Active, plain.InnerState);

        // Without a priority list only the pending exit point is accepted again.
        Assert.True(plain.RequestExit("Out"));
        // Index 0 is accepted after Out while Back is refused. This fits Out being Plain's exit 0.
        Assert.True(plain.RequestExit(0));
        Assert.False(plain.RequestExit("Back"));
    }

    [Fact]
    public void InvalidPendingExitPointsAreDroppedAndUnlinkedExitsLeaveTheParentRunning()
    {
        HSMStateMachine machine = StartMachine();
        machine.Root.ActiveStates[0].RequestExit("Urgent");
        Frames(1);
        IHSMState plain = machine.Root.ActiveStates[0];

        // The test sets an exit point that Plain does not have. The next frame clears it and
        // leaves Plain active.
        plain.PendingExitPoint = 5;
        Frames(1);
        Assert.Null(plain.PendingExitPoint);
        Assert.Equal(new[] { plain }, machine.Root.ActiveStates);

        // Back has no link, so Plain ends while the root keeps running with no active child and no
        // root exit.
        plain.RequestExit("Back");
        Frames(1);
        Assert.Equal(InnerState.Inactive, plain.InnerState);
        Assert.Empty(machine.Root.ActiveStates);
        Assert.Equal(InnerState.Active, machine.Root.InnerState);
        Assert.DoesNotContain("Root exit", Calls);
    }

    [Fact]
    public void StaticStateIsReadFromTheStateRefAndConvertedToTheAskedType()
    {
        HSMStateMachine machine = StartMachine();
        HsmWork work = machine.transform.FindChild("Work").GetComponent<HsmWork>();

        // Values are converted to the asked type: int 3, float 0.5, an enum and a Type. bad cannot
        // become an int, so 7 comes back. For long the test expects the fallback 9 even though
        // speed holds 3.
        Assert.Equal("3", work.Read("speed"));
        Assert.Equal("none", work.Read("missing"));
        Assert.Equal(3, work.Read("speed", 0));
        Assert.Equal(0.5f, work.Read("rate", 0f));
        Assert.True(work.Read("on", false));
        Assert.Equal(HSMStateMachine.Group.UI, work.Read("group", HSMStateMachine.Group.Core));
        Assert.Equal(typeof(int), work.Read("type", typeof(string)));
        Assert.Equal("abc", work.Read("bad", "x"));
        Assert.Equal(7, work.Read("bad", 7));
        Assert.Equal(7, work.Read("missing", 7));
        Assert.Equal(9L, work.Read("speed", 9L));
    }

    [Fact]
    public void PausedGroupsAndMachinesStopUpdatesAndTransitions()
    {
        HSMStateMachine machine = StartMachine();
        HsmWork work = machine.transform.FindChild("Work").GetComponent<HsmWork>();

        // With the Player group paused for two frames, no callback of Work runs, so the counts
        // stay at one each.
        HSMStateMachine.Pause(HSMStateMachine.Group.Player, true);
        Frames(2);
        Assert.Equal(new[] { 1, 1, 1 }, new[] { work.Updates, work.Fixed, work.Late });

        HSMStateMachine.Pause(false);
        // Work's second update requests Done, but after that frame the transition is still only
        // pending. Pausing the machine then holds it back until the machine is unpaused.
        HSMStateMachine.PauseAllExcept(HSMStateMachine.Group.Player, true);
        Frames(1);
        Assert.Equal(2, work.Updates);
        Assert.True(machine.Root.ActiveStates[0].TransitionPending);

        HSMStateMachine.Pause(false);
        machine.Paused = true;
        Frames(1);
        Assert.DoesNotContain("Work exit", Calls);

        machine.Paused = false;
        Frames(1);
        Assert.Contains("Work exit", Calls);
    }

    [Fact]
    public void StopExitsTheTreeAndResetForgetsItSoStartEntersAgain()
    {
        HSMStateMachine machine = StartMachine();
        HsmWork work = machine.transform.FindChild("Work").GetComponent<HsmWork>();

        machine.StopMachine();
        // StopMachine acts without a frame: Work exits before the root, and the next frame gives
        // Work no update.
        Assert.Equal(new[] { "Work exit", "Root exit" }, Calls.GetRange(3, Calls.Count - 3));
        Assert.False(work.gameObject.activeSelf);
        Assert.Equal(InnerState.Inactive, machine.Root.InnerState);
        Frames(1);
        Assert.Equal(1, work.Updates);

        Calls.Clear();
        machine.StartMachine();
        Assert.Equal(new[] { "Root enter Machine(Clone)", "Work loaded", "Work enter 3" }, Calls);

        // Reset sends no exits, and warns that Work was still active.
        Calls.Clear();
        machine.ResetMachine();
        Assert.Contains("Reseting state Machine(Clone), still has active child states, could cause undefined behaviour.", Log);
        machine.StartMachine();
        Assert.Equal(new[] { "Root enter Machine(Clone)", "Work loaded", "Work enter 3" }, Calls);
    }
}
