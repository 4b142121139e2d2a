using System;
using System.IO;
using System.Linq;
using System.Text;
using Fly.FlyCommon;
using Fly.Common.Linq;
using Fly.Common.WorkFlow;
using Fly.Resource;

// The typical call of each part, one after another.
class Program
{
    public class Person { public string Name { get; set; } public int Age { get; set; } }

    public class PersonCondition : IParameterCondition
    {
        public ParameterValue<string> Name { get; set; }
        public ParameterValues<int> Age { get; set; }
    }

    static void Main()
    {
        // 001: load a workflow file and advance a flow.
        FlowHelper.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "flow.xml"));
        string code = "0";
        foreach (var step in new[] { Tuple.Create("staff", OptType.Post), Tuple.Create("manager", OptType.Audit) })
        {
            var result = FlowHelper.GetNextFlowCode(step.Item1, "", "100", "Leave", code, step.Item2);
            code = result.NextFlowCode;
            // 007: a resource read from the configured XML file.
            Console.WriteLine(Resource.GetContent("FlowMoved", step.Item1, FlowHelper.GetFlowCodeTitle("100", "Leave", code), code));
        }

        // 006: a condition over an in-memory list.
        var people = new[] { new Person { Name = "Ann", Age = 17 }, new Person { Name = "Andy", Age = 35 }, new Person { Name = "Bea", Age = 40 } };
        var ages = new ParameterValues<int> { Logic = LogicEnum.And };
        ages.Values.Add(new ParameterValue<int> { V = 18, O = OptEnum.GreaterThanOrEqual });
        ages.Values.Add(new ParameterValue<int> { V = 65, O = OptEnum.LessThan });
        var condition = new PersonCondition { Name = new ParameterValue<string> { V = "An", O = OptEnum.StartWith }, Age = ages };
        Console.WriteLine("Adults whose name starts with An: " + string.Join(", ", people.AsQueryable().BuildCondition(condition).Select(p => p.Name)));

        // 005: DES in its hex form, and text checked by the SQL filter.
        string secret = DESHelper.Encrypt("leave approved", "12345678", "87654321", Encoding.UTF8);
        Console.WriteLine("DES: " + secret + " -> " + DESHelper.Decrypt(secret, "12345678", "87654321", Encoding.UTF8));
        Console.WriteLine("SqlFilter(\"1; delete from t\"): " + StringHelper.SqlFilter("1; delete from t"));
    }
}
