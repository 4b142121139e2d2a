/*
 * Tests that BuildCondition turns a condition object into a filter over an in-memory query of four
 * people. Each ParameterValue property of one condition is joined with And, and a list of
 * conditions is joined with Or. A ParameterValues property joins its own values by its Logic. Null
 * values, empty value sets, text operators on numbers and plain properties add nothing. Results
 * come back in the order of People, so expected arrays follow that order.
 */
using System.Collections.Generic;
using System.Linq;
using Fly.Common.Linq;
using Xunit;

public class ParameterBuilderTests
{
    public class Person
    {
        public string Name { get; set; }
        public int Age { get; set; }
    }

    public class PersonCondition : IParameterCondition
    {
        public ParameterValue<string> Name { get; set; }
        public ParameterValue<int> Age { get; set; }
    }

    public class AgeCondition : IParameterCondition
    {
        public ParameterValues<int> Age { get; set; }
        public ParameterValue<string> Name { get; set; }
        public string Note { get; set; }
    }

    /// <summary>
    /// Two people share age 30 and two names start with "A", so combined conditions can single out
    /// one row.
    /// </summary>
    static readonly Person[] People =
    {
        new Person { Name = "Alice", Age = 18 },
        new Person { Name = "Bob", Age = 20 },
        new Person { Name = "Carol", Age = 30 },
        new Person { Name = "Alan", Age = 30 },
    };

    /// <summary>
    /// Filters People with the condition, then projects names in source order so the tests can
    /// compare arrays directly.
    /// </summary>
    static string[] Names(object condition)
    {
        return People.AsQueryable().BuildCondition(condition).Select(p => p.Name).ToArray();
    }

    /// <summary>
    /// Builds one value with its operator, letting the generic type be inferred from the value.
    /// </summary>
    static ParameterValue<T> V<T>(T value, OptEnum opt)
    {
        return new ParameterValue<T> { V = value, O = opt };
    }

    [Fact]
    public void FiltersByOneConditionJoinedWithAnd()
    {
        // StartWith "A" keeps Alice and Alan, Equal 30 keeps Carol and Alan, and the And join
        // leaves only Alan.
        Assert.Equal(new[] { "Alan" }, Names(new PersonCondition { Name = V("A", OptEnum.StartWith), Age = V(30, OptEnum.Equal) }));
        // A condition with no values and an object that is no condition both leave every row.
        Assert.Equal(People.Length, Names(new PersonCondition()).Length);
        Assert.Equal(People.Length, Names("not a condition").Length);
    }

    [Fact]
    public void JoinsASetOfConditionsWithOr()
    {
        var set = new List<IParameterCondition>
        {
            new PersonCondition { Name = V("Alice", OptEnum.Equal) },
            new PersonCondition { Name = V("a", OptEnum.Like), Age = V(30, OptEnum.Equal) },
            new PersonCondition(),
        };
        // Alice comes from the first condition, and Carol and Alan from the second; Bob is absent,
        // so the empty third condition does not widen the Or to every row.
        Assert.Equal(new[] { "Alice", "Carol", "Alan" }, Names(set));
    }

    [Fact]
    public void JoinsTheValuesOfOneFieldWithTheirLogic()
    {
        // Strict bounds with And: 18 fails "> 18", 30 fails "< 30", and only Bob's 20 passes.
        var between = new ParameterValues<int> { Logic = LogicEnum.And };
        between.Values.Add(V(18, OptEnum.GreaterThan));
        between.Values.Add(V(30, OptEnum.LessThan));
        Assert.Equal(new[] { "Bob" }, Names(new AgeCondition { Age = between }));

        var either = new ParameterValues<int>();
        either.Values.Add(V(18, OptEnum.Equal));
        either.Values.Add(V(20, OptEnum.Equal));
        // Logic is left at its default here, and both ages match, so the default joins the values
        // with Or.
        Assert.Equal(new[] { "Alice", "Bob" }, Names(new AgeCondition { Age = either }));

        // No values, or only null ones, add nothing; a plain property is not a parameter.
        var empty = new ParameterValues<int> { Logic = LogicEnum.And };
        Assert.Equal(new[] { "Bob" }, Names(new AgeCondition { Age = empty, Name = V("Bob", OptEnum.Equal), Note = "any" }));
    }

    [Theory]
    [InlineData(OptEnum.NotEqual, "Alice,Carol,Alan")]
    [InlineData(OptEnum.GreaterThanOrEqual, "Bob,Carol,Alan")]
    [InlineData(OptEnum.LessThanOrEqual, "Alice,Bob")]
    public void ComparesNumbers(OptEnum opt, string expected)
    {
        // Against 20: NotEqual drops Bob, GreaterThanOrEqual keeps 20 and both 30s, and
        // LessThanOrEqual keeps 18 and 20.
        Assert.Equal(expected, string.Join(",", Names(new PersonCondition { Age = V(20, opt) })));
    }

    [Theory]
    [InlineData(OptEnum.NotLike, "li", "Bob,Carol,Alan")]
    [InlineData(OptEnum.EndWith, "n", "Alan")]
    [InlineData(OptEnum.NotStartWith, "A", "Bob,Carol")]
    [InlineData(OptEnum.NotEndWith, "l", "Alice,Bob,Alan")]
    public void MatchesText(OptEnum opt, string value, string expected)
    {
        // NotLike "li" drops Alice alone; NotEndWith "l" drops Carol alone.
        Assert.Equal(expected, string.Join(",", Names(new PersonCondition { Name = V(value, opt) })));
    }

    [Fact]
    public void IgnoresTextOperatorsOnNumbersAndNullValues()
    {
        // Like on an int field and a null string value are both skipped, so all four rows remain.
        Assert.Equal(People.Length, Names(new PersonCondition { Age = V(3, OptEnum.Like), Name = V<string>(null, OptEnum.Equal) }).Length);
    }
}
