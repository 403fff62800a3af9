using UnityEngine;
using Xunit;

public class HsmFlow : HSMStateBehaviour
{
    public override bool StateExit()
    {
        HsmStateMachineTests.Calls.Add("Flow exit");
        return true;
    }
}

public class HsmLoaderTests : PlayerTest
{
    public HsmLoaderTests()
    {
        HsmStateMachineTests.Calls.Clear();
    }

    [Fact]
    public void LoaderBuildsARuntimeTreeThatItsControllerRuns()
    {
        GameObject loader = (GameObject)Object.Instantiate(Resources.Load("Hsm/Loader"));
        Frames(1);
        Assert.False(loader.activeSelf);
        Assert.Same(loader.GetComponent<HSMLoader>(), Object.FindObjectOfType<HSMController>().Loader);

        // Work's logic comes from its prefab, with the static state copied from the root's ref.
        HsmWork work = Object.FindObjectOfType<HsmWork>();
        Assert.Equal("WorkLogic", work.name);
        Assert.Equal(new[] { "Work loaded", "Work enter 3" }, HsmStateMachineTests.Calls);

        Assert.True(work.Finish());
        Frames(1);
        Assert.Equal(new[] { "Work exit", "Rest enter payload" }, HsmStateMachineTests.Calls.GetRange(2, 2));
        Assert.False(work);
        Assert.NotNull(Object.FindObjectOfType<HsmRest>());
    }

    [Fact]
    public void AChildsOwnUpdatesEndTheFlowAtTheRootsExit()
    {
        // Work asks for Done on its second update; Done links to the root's own exit.
        Object.Instantiate(Resources.Load("Hsm/FlowLoader"));
        Frames(4);
        Assert.Equal(new[] { "Work loaded", "Work enter 0", "Work exit", "Flow exit" }, HsmStateMachineTests.Calls);
        Assert.Equal(0, Object.FindObjectOfType<HSMController>().ExitPoint);
    }

    [Fact]
    public void StatesLoadedWithTheirParentKeepTheirLogicUntilTheParentExits()
    {
        HSMStateMachine machine = ((GameObject)Object.Instantiate(Resources.Load("Hsm/Preload"))).GetComponent<HSMStateMachine>();
        Frames(1);
        IHSMState work = machine.Root.ActiveStates[0];
        GameObject logic = machine.transform.FindChild("WorkLogic").gameObject;
        Assert.Equal(new[] { "Work loaded", "Work enter 0" }, HsmStateMachineTests.Calls);
        Assert.True(logic.activeSelf);

        // Done has no link here: Work goes back to Loaded and its logic is only switched off.
        Frames(2);
        Assert.Equal(InnerState.Loaded, work.InnerState);
        Assert.Empty(machine.Root.ActiveStates);
        Assert.False(logic.activeSelf);

        machine.StopMachine();
        Frames(1);
        Assert.Equal(InnerState.Inactive, work.InnerState);
        Assert.False(logic);
    }
}
