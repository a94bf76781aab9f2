/*
 * Checks that a new core, with no device connected, lists six languages by culture name and has a
 * 448-entry communication object table.
 */
using item.ControllerCore;
using Xunit;

namespace itemControllerCore.Tests;

public class CoreTests
{
    [Fact]
    public void NewCoreListsLanguagesAndTheObjectTable()
    {
        using var core = new ControllerCore(ControllerCoreMode.full);

        Assert.Equal(new[] { "de", "en", "fr", "es", "it", "pl" }, core.Languages.Select(l => l.Culture.Name));
        var list = core.GetComObjectList();
        // The table must have exactly 448 entries, so adding or removing an object type breaks
        // this test.
        Assert.Equal(448, list.Count);
        Assert.Contains(list, o => o.ID == ComObjectType.POSACTUAL);
    }
}
