using System;
using System.Globalization;
using Telbezo.Palplus.Base.Units;
using Telbezo.Palplus.Local.Api;
using Xunit;

namespace Telbezo.Palplus.SampleLibrary.Tests
{
    /// <summary>The runner's rules, each through a small program run by Sample.Execute on the in-memory machine.</summary>
    public class RunnerRulesTests
    {
        [Theory]
        // for loop with a negative step: 10, 7, 4, 1 in that order
        [InlineData("program P : Integer;\nvar i, n : Integer := 0;\nbegin\n for i := 10 to 1 step -3 do\n  n := n * 10 + i;\n end\n return n;\nend", "Done", "10741")]
        // a step of 0 is refused
        [InlineData("program P : Integer;\nvar i : Integer;\nbegin\n for i := 1 to 3 step 0 do\n  ;\n end\n return i;\nend", "Refused", null)]
        // if/else and string concatenation, from the empty string
        [InlineData("program P : String;\nvar i : Integer;\n s : String := \"\";\nbegin\n for i := 1 to 3 do\n  if i = 2 then\n   s := s + \"b\";\n  else\n   s := s + \"a\";\n  end\n end\n return s;\nend", "Done", "aba")]
        // a function's defaults fill what each call leaves out; arguments positional and named
        [InlineData("program P : Integer;\nfunction F(a : Integer; b : Integer = 10; c : Integer = 100) : Integer;\nbegin\n return a + 2 * b + 3 * c;\nend\nbegin\n return F(1) * 1000000 + F(1, 2) * 1000 + F(c = 2, a = 1);\nend", "Done", "321305027")]
        // integer division truncates; by zero the run ends in Error
        [InlineData("program P : Integer;\nbegin\n return 7 / 2 - -7 / 2 * 10;\nend", "Done", "33")]
        [InlineData("program P : Integer;\nvar z : Integer := 0;\nbegin\n return 1 / z;\nend", "Error", "")]
        // quantities compute and compare in SI units
        [InlineData("program P : Volume;\nvar v : Volume := 0 uL;\nbegin\n if 1 mL > 900 uL and 2 min = 120 s then\n  v := 1 mL + 500 uL * 2;\n end\n return v;\nend", "Done", "2E-06 m3")]
        // a percentage is a number: 50 % of 10 is the Float 5, and of 2 uL a volume
        [InlineData("program P : Volume;\nvar x : Float;\nbegin\n x := 10 * 50 %;\n return 2 uL * 50 % * x;\nend", "Done", "5E-09 m3")]
        // 'is' tests the value's type
        [InlineData("program P : Boolean;\nvar v : Volume := 1 uL;\nbegin\n return 1 is Integer and not (1.5 is Integer) and (v + 1 mL) is Volume;\nend", "Done", "True")]
        public void ProgramsReturnTheirValue(string script, string finalState, string value)
        {
            var sample = TestSamples.Prepare(TestSamples.Create(new InMemoryMachine(), script));
            if (sample.State == SampleState.Parsed)
            {
                sample.Execute();
                Assert.Equal(value, Format(TestSamples.ReadLog(sample).ReturnValue));
            }

            Assert.Equal(finalState, sample.State.ToString());
        }

        [Theory]
        // procedures call procedures, with positional arguments
        [InlineData("program P;\nprocedure Inner(t : Time);\nbegin\n Wait(Time = t);\nend\nprocedure Outer(t : Time);\nbegin\n Inner(t);\n Inner(t * 2);\nend\nbegin\n Outer(1 s);\n Outer(t = 5 s);\nend",
            "Wait(Time=1); Wait(Time=2); Wait(Time=5); Wait(Time=10)")]
        // an enumeration argument passes on each pass of a loop
        [InlineData("program P;\ntype\n Speed = Integer set (Slow: 250, Fast: 750);\nvar i : Integer;\nprocedure Heat(s : Speed = #Fast);\nbegin\n Incubate(Incubator = @Agitator1, Temperature = 40 C, Speed = s);\nend\nbegin\n for i := 1 to 2 do\n  Heat(#Slow);\n end\n Heat();\nend",
            "Incubate(Incubator=Agitator1, Temperature=313.15, Speed=250); Incubate(Incubator=Agitator1, Temperature=313.15, Speed=250); Incubate(Incubator=Agitator1, Temperature=313.15, Speed=750)")]
        // an Integer argument after a call that ran an activity
        [InlineData("program P;\nfunction Two() : Integer;\nbegin\n Wait(Time = 1 s);\n return 2;\nend\nbegin\n TransportVial(Source = @Vial1, Target = @Cooler1, Position = Two());\nend",
            "Wait(Time=1); TransportVial(Source=Vial1, Target=Cooler1, Position=2)")]
        // an index picks the tray's element from 1
        [InlineData("program P;\nbegin\n Aspirate(Source = @Tray1[2], Volume = 1 uL);\n Aspirate(Source = @Tray1[3], Volume = 1 uL);\nend",
            "Aspirate(Source=Vial2, Volume=1E-09, FillSpeed=5E-09); Aspirate(Source=Vial3, Volume=1E-09, FillSpeed=5E-09)")]
        // an activity in an argument runs once
        [InlineData("program P;\nbegin\n Incubate(Incubator = @Agitator1, Temperature = ReadTemperature(Incubator = @Agitator1));\nend",
            "ReadTemperature(Incubator=Agitator1); Incubate(Incubator=Agitator1, Temperature=313.15, Speed=500)")]
        public void ProgramsRunTheirActivities(string script, string activities)
        {
            var machine = new InMemoryMachine();
            var sample = TestSamples.Create(machine, script);

            TestSamples.Prepare(sample).Execute();

            Assert.Equal(SampleState.Done, TestSamples.ReadLog(sample).FinalState);
            Assert.Equal(activities, string.Join("; ", TestSamples.Activities(machine)));
        }

        private static string Format(object value)
        {
            var quantity = value as Quantity;
            if (quantity != null)
            {
                return quantity.ValueSI.ToString("G10", CultureInfo.InvariantCulture) + " " + quantity.Unit.SIUnitSymbol;
            }
            return value is double ? ((double)value).ToString("G10", CultureInfo.InvariantCulture) : Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
