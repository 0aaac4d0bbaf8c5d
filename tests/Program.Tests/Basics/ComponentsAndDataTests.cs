/*
 * Checks small standalone pieces one at a time: a settings table keyed by type, the cargo
 * descriptors' names, a constant rotation driven by the engine loop, the acceleration conversion
 * to and from the platform's three-axis range, a flat grid and an ordered list of result rows.
 * Each test builds its objects directly and reads back the results. Only the rotation test
 * advances frames, and the constructor resets the engine loop before every test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MojoSharp.Machine;
using Tellador.DynamicObject.Descriptors;
using TellaDor.Cargo;
using TellaDor.Services.DeformableTerrains;
using UnityEngine;
using Xunit;

namespace Program.Tests
{
    public class ComponentsAndDataTests
    {
        public ComponentsAndDataTests()
        {
            EngineLoop.Reset();
        }

        [Fact]
        public void SettingsAssetsWriteThemselvesUnderTheirType()
        {
            var table = new Dictionary<Type, ConfigurableSetting>();
            var first = ScriptableObject.CreateInstance<SpecialScreenConfigurableSetting>();
            var second = ScriptableObject.CreateInstance<SpecialScreenConfigurableSetting>();
            second.targetDisplay = 2;
            var plain = ScriptableObject.CreateInstance<ConfigurableSetting>();
            first.Write(ref table);
            second.Write(ref table);
            plain.Write(ref table);
            // Both special-screen instances share one concrete type, so the second write replaces
            // the first under the same key. That is why three writes leave a count of 2, and why
            // the entry is second, not first.
            Assert.Equal(2, table.Count);
            Assert.Same(second, table[typeof(SpecialScreenConfigurableSetting)]);
            Assert.Same(plain, table[typeof(ConfigurableSetting)]);
        }

        [Fact]
        public void CargoDescriptorsNameTheirPrefabAndPlaceholder()
        {
            // Only concrete types in the cargo namespace that derive from the base descriptor are
            // counted, so adding or removing a descriptor changes the expected 16.
            var types = typeof(BasePalletDescriptor).Assembly.GetTypes()
                .Where(t => t.Namespace == "TellaDor.Cargo" && typeof(BaseDynamicObjectDescriptor).IsAssignableFrom(t) && !t.IsAbstract).ToList();
            Assert.Equal(16, types.Count);
            var go = new GameObject("cargo");
            var prefabs = new HashSet<string>();
            foreach (var type in types)
            {
                // All descriptors go onto one GameObject, so the GetComponent calls below find the
                // instances made in this loop.
                var descriptor = (BaseDynamicObjectDescriptor)go.AddComponent(type);
                Assert.False(string.IsNullOrEmpty(descriptor.PrefabName));
                Assert.EndsWith("_TM", descriptor.TMPlaceholderName);
                // HashSet.Add returns false on a repeat, so a prefab name shared by two types
                // fails here and the message names it.
                Assert.True(prefabs.Add(descriptor.PrefabName), descriptor.PrefabName + " is named twice");
            }
            var cone = go.GetComponent<ConeDescriptor>();
            Assert.Equal(cone.PrefabName + "_TM", cone.TMPlaceholderName);
            Assert.Equal("Pallet Of Packages (Merged) (Normal Weight)_TM", go.GetComponent<PalletPackagesMergedNormalWrappedDescriptor>().TMPlaceholderName);
        }

        [Fact]
        public void SimpleConstantRotationTurnsAtItsRate()
        {
            var go = new GameObject("wheel");
            var rotation = go.AddComponent<SimpleConstantRotation>();
            rotation.localAxis = EdyCommonTools.MathUtility.Axis.Up;
            rotation.rate = 45f;
            // One second at 0.02 s a step is 50 steps, so at 45 degrees a second the yaw should
            // end near 45. DeltaAngle keeps a wrap past 360 from failing the check.
            EngineLoop.Run(1f, 0.02f);
            Assert.Same(go.transform, rotation.target);
            Assert.True(Mathf.Abs(Mathf.DeltaAngle(go.transform.eulerAngles.y, 45f)) < 1.5f, go.transform.eulerAngles.ToString());
        }

        [Fact]
        public void PlatformAccelerationMapsToZeroOneAndBack()
        {
            var dof = OutputTo3DofConverter.To3DofAcceleration(new Vector3(0.2f, 0f, 0.4f));
            // Only x is pinned here; the round trip below must return all three inputs to four
            // decimals.
            Assert.Equal(0.3f, dof.x, 4);
            var back = OutputTo3DofConverter.ToVehicleAcceleration(dof);
            Assert.Equal(new[] { 0.2f, 0f, 0.4f }, new[] { back.x, back.y, back.z }.Select(v => (float)Math.Round(v, 4)));
        }

        [Fact]
        public void SampleDataIsAFlatGridAndResultsRowsKeepOrder()
        {
            var grid = new SampleData<int>(4, 3);
            grid[1, 2] = 7;
            // Index 9 is 2 × 4 + 1, so the second index steps by the first constructor argument
            // and the first index steps by one.
            Assert.Equal(7, grid.Data[9]);
            Assert.Equal(7, grid[1, 2]);

            var rows = new ResultsRows();
            rows.AddRow("speed", "10");
            rows.AddRow("gear", "2");
            rows.AddRow("speed", "12");
            // A repeated key stays as its own row, in the order the rows were added.
            Assert.Equal(new[] { "speed=10", "gear=2", "speed=12" }, rows.Select(r => r.Key + "=" + r.Value));
            rows.Clear();
            Assert.Equal(0, rows.Count);
        }
    }
}
