/*
 * Tests FlowHelper over the flows in flow.xml, mostly for area "100" and class "A". It checks how
 * an operation by a role moves a record's flow code and refuses missing rights or unknown flows.
 * It also covers the status and title lists built for a role and the creator check. Short-code
 * conversion, class lists by type and progress nodes are covered too. Failing lookups return null
 * or an empty result and put the reason in the out message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Fly.Common.WorkFlow;
using Xunit;

public class FlowHelperTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so the configuration is loaded again before every
    /// test.
    /// </summary>
    public FlowHelperTests()
    {
        FlowHelper.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "flow.xml"));
    }

    [Fact]
    public void AdvancesAFlowFromDraftToTheFinalNode()
    {
        // Posting from the draft code "0" moves to "0,011"; the audit step after it reaches the
        // final code "1,019,021".
        var posted = FlowHelper.GetNextFlowCode("creator", "", "100", "A", "0", OptType.Post);
        Assert.True(posted.Result);
        Assert.Equal("0,011", posted.NextFlowCode);
        Assert.False(posted.IsFinal);

        var audited = FlowHelper.GetNextFlowCode("auditor", "", "100", "A", posted.NextFlowCode, OptType.Audit);
        Assert.True(audited.Result);
        Assert.True(audited.IsFinal);
        Assert.Equal("1,019,021", audited.NextFlowCode);

        // Rejecting the submitted code "0,011" moves it to "0,019" rather than back to "0".
        var rejected = FlowHelper.GetNextFlowCode("auditor", "", "100", "A", "0,011", OptType.Reject);
        Assert.Equal("0,019", rejected.NextFlowCode);

        // A new record has no code yet.
        Assert.Equal("0,011", FlowHelper.GetNextFlowCode("creator", "", "100", "A", null, OptType.Post).NextFlowCode);
    }

    [Fact]
    public void RefusesMissingRightsAndUnknownFlows()
    {
        var noRight = FlowHelper.GetNextFlowCode("creator", "", "100", "A", "0,011", OptType.Audit);
        Assert.False(noRight.Result);
        Assert.Equal("不具有该操作权限！", noRight.Message);

        // The second argument names a manager; the call succeeds when that manager holds the right
        // the user lacks.
        var byManager = FlowHelper.GetNextFlowCode("nobody", "auditor", "100", "A", "0,011", OptType.Audit);
        Assert.True(byManager.Result);

        // Area "999" has no flow configured, so the call fails with a message.
        var noFlow = FlowHelper.GetNextFlowCode("creator", "", "999", "A", "0", OptType.Post);
        Assert.False(noFlow.Result);
        Assert.Equal("未检测到该业务的流程配置！", noFlow.Message);
    }

    [Fact]
    public void EditStaysOnTheNodeOnlyWhileItIsOpen()
    {
        var edit = FlowHelper.GetNextFlowCode("creator", "", "100", "A", "0", OptType.Edit);
        Assert.True(edit.Result);
        Assert.Equal("0", edit.NextFlowCode);

        // Editing is allowed on "0", which stays unchanged, but refused on the rejected code
        // "0,019".
        Assert.False(FlowHelper.GetNextFlowCode("creator", "", "100", "A", "0,019", OptType.Edit).Result);

        // A manager named by a User entry may edit too; a role is matched against Role entries alone.
        Assert.True(FlowHelper.GetNextFlowCode("nobody", "admin", "100", "A", "1,019,021", OptType.Edit).Result);
        Assert.False(FlowHelper.GetNextFlowCode("admin", "", "100", "A", "1,019,021", OptType.Edit).Result);
    }

    [Fact]
    public void GivesTheTitleOfTheCurrentCode()
    {
        Assert.Equal("提交待审", FlowHelper.GetFlowCodeTitle("100", "A", "0,011"));
        Assert.Equal("审核通过", FlowHelper.GetFlowCodeTitle("100", "A", "1,019,021"));
        // An unknown area gives an empty title rather than null.
        Assert.Equal("", FlowHelper.GetFlowCodeTitle("999", "A", "0"));
    }

    [Fact]
    public void ListsStatusCodesForARoleWithTheCreatorsFinishingCodes()
    {
        string msg;
        // Codes are grouped by status key; for the auditor, status "7" appears only in the variant
        // that joins codes into one string.
        var own = FlowHelper.GetAllStatusFlowCodes("auditor", "100", "A", out msg);
        Assert.Equal(new[] { "0,011" }, own["5"]);
        Assert.Equal(new[] { "0,019" }, own["6"]);
        Assert.False(own.ContainsKey("7"));

        var joined = FlowHelper.GetAllStatusFlowCodes2("auditor", "100", "A", out msg);
        Assert.Equal("1,019,021", joined["7"]);

        var creator = FlowHelper.GetAllStatusFlowCodes2("creator", "100", "A", out msg);
        // When a status has more than one code, the joined variant separates them with "|".
        Assert.Equal("0|0,019", creator["4"]);

        // An empty role and an unknown class each return null with their own message.
        Assert.Null(FlowHelper.GetAllStatusFlowCodes("", "100", "A", out msg));
        Assert.Equal("角色ID为空", msg);
        Assert.Null(FlowHelper.GetAllStatusFlowCodes2("auditor", "100", "Z", out msg));
        Assert.Equal("地区与业务对应的流程不存在", msg);
    }

    [Fact]
    public void GroupsStatusCodesByTitle()
    {
        string msg;
        var byTitle = FlowHelper.GetAllStatusFlowCodesByTitle("auditor", "100", "A", out msg);
        // Keys keep the order of the titles, and each title maps to its codes.
        Assert.Equal(new[] { "提交待审", "未审核", "审核通过" }, byTitle.Keys.ToArray());
        Assert.Equal(new[] { "1,019,021" }, byTitle["审核通过"]);

        var creator = FlowHelper.GetAllStatusFlowCodesByTitle2("creator", "100", "A", out msg);
        Assert.Equal("0,000", creator["起草"]);

        Assert.Null(FlowHelper.GetAllStatusFlowCodesByTitle2("auditor", "999", "A", out msg));
        Assert.Equal("地区与业务对应的流程不存在", msg);
    }

    [Fact]
    public void GroupsByTitleForAnAreaAloneWithoutTakingAnAreaThatEndsWithIt()
    {
        string msg;
        // With no class given, the titles match those of class "A".
        var byTitle = FlowHelper.GetAllStatusFlowCodesByTitle("auditor", "100", "", out msg);
        Assert.Equal(new[] { "提交待审", "未审核", "审核通过" }, byTitle.Keys.ToArray());
    }

    [Fact]
    public void ListsBusinessStatusesAndTheRolesProcessingOnes()
    {
        string msg;
        var all = FlowHelper.GetAllBusinessStatus("100", "A", out msg);
        // The first key is the empty code, which labels the list entry that covers every status.
        Assert.Equal(new[] { "", "0", "0,011", "0,019", "1,019,021" }, all.Keys.ToArray());
        Assert.Equal("全部", all[""]);
        Assert.Equal("审核通过", all["1,019,021"]);

        var processing = FlowHelper.GetAllBusinessStatusAndProcessing("auditor", "100", "A", out msg);
        Assert.Equal("处理中", processing["0,011"]);
        // For the auditor the code it processes is moved to the front after the empty key and
        // labelled as processing.
        Assert.Equal(new[] { "", "0,011", "0", "0,019", "1,019,021" }, processing.Keys.ToArray());

        var withAll = FlowHelper.GetAllBusinessStatusAndProcessing("creator", "100", "A", out msg, true);
        // With the last argument true, the second key joins the creator's codes with "@".
        Assert.Equal("0@0,019", withAll.Keys.ElementAt(1));
        Assert.Equal("起草", withAll["0"]);

        Assert.Null(FlowHelper.GetAllBusinessStatus("100", "", out msg));
        Assert.Equal("业务ID为空", msg);
    }

    [Fact]
    public void TellsCreatorsFromOtherRoles()
    {
        string msg;
        // Returns 1 for the creator role, 2 for another role in the flow and 0 for a role outside
        // it; class "-1" gives 2 even for an unknown role, and an empty area gives 0 with a
        // message.
        Assert.Equal(1, FlowHelper.CheckCreater("100", "A", "creator", out msg));
        Assert.Equal(2, FlowHelper.CheckCreater("100", "A", "auditor", out msg));
        Assert.Equal(0, FlowHelper.CheckCreater("100", "A", "nobody", out msg));
        Assert.Equal("该角色不在流程内，可为查询者", msg);
        Assert.Equal(2, FlowHelper.CheckCreater("100", "-1", "nobody", out msg));
        Assert.Equal(0, FlowHelper.CheckCreater("", "A", "creator", out msg));
        Assert.Equal("地区编号为空", msg);
    }

    [Fact]
    public void ConvertsShortCodesToLongOnes()
    {
        // The flag sets the leading digit: "21" with false becomes "0,019,021" and "31" with true
        // becomes "1,019,029,031"; "0" stays as it is, and an input already in long form gives "".
        Assert.Equal("0,019,021", FlowHelper.Convert2LongFlowCode("21", false));
        Assert.Equal("1,019,029,031", FlowHelper.Convert2LongFlowCode("31", true));
        Assert.Equal("0", FlowHelper.Convert2LongFlowCode("0", false));
        Assert.Equal("", FlowHelper.Convert2LongFlowCode("0,011", false));
    }

    [Fact]
    public void ListsClassesOfATypeForARole()
    {
        string msg;
        Assert.Equal(new[] { "A" }, FlowHelper.GetClassIDListbyType("100", "biz", "auditor", out msg));
        // A null role lists the classes of the type without filtering by role; a role without
        // rights gets an empty list, and an empty type gives null.
        Assert.Equal(new[] { "B" }, FlowHelper.GetClassIDListbyType("100", "OTHER", null, out msg));
        Assert.Empty(FlowHelper.GetClassIDListbyType("100", "Biz", "nobody", out msg));
        Assert.Null(FlowHelper.GetClassIDListbyType("100", "", "auditor", out msg));
        Assert.Equal("业务类型为空", msg);
    }

    [Fact]
    public void GivesTheProgressOfAFlow()
    {
        // At "0,011" the first two of the three nodes are current; only at the final code does the
        // last node become current, and an unknown area gives no nodes.
        var nodes = FlowHelper.GetProgressNodes("A", "100", "0,011");
        Assert.Equal(new[] { OptType.Post, OptType.Audit, OptType.UnlockReject }, nodes.Select(n => n.Opt).ToArray());
        Assert.Equal(new[] { "提交待审", "审核", "完成" }, nodes.Select(n => n.Title).ToArray());
        Assert.Equal(new[] { "0", "0,019", "0,011" }, nodes[0].FlowCodes);
        Assert.Equal(new[] { true, true, false }, nodes.Select(n => n.IsCurrent).ToArray());
        Assert.Equal(new[] { "1,019,021" }, nodes[2].FlowCodes);

        Assert.True(FlowHelper.GetProgressNodes("A", "100", "1,019,021")[2].IsCurrent);
        Assert.Empty(FlowHelper.GetProgressNodes("A", "999", "0"));
    }
}
