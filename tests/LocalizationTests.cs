// Issue 7: the localisation table: a localised label shows its English text, a missing key shows [KEY].
using System;
using TMPro;
using UnityEngine;
using Xunit;

public class LocalizationTests
{
    /// <summary>
    /// Makes a LocalizationNode with a TMP text and the given key in its value field, and returns
    /// the text after activation.
    /// </summary>
    static TextMeshProUGUI Label(string key)
    {
        var node = SceneKit.Make<LocalizationNode>("Label");
        node.gameObject.AddComponent<TextMeshProUGUI>();
        node.Set("value", key).Activate();
        return node.GetComponent<TextMeshProUGUI>();
    }

    [Fact]
    public void ALocalisedLabelShowsItsEnglishText()
    {
        SceneKit.Fresh();
        TaskDataTests.MakeManagers(0, 0);

        // A known key gives its English text, and a missing key comes back wrapped in square
        // brackets.
        Assert.Equal("Tasks", Label("TASKS").text);
        Assert.Equal("[NO_SUCH_KEY]", Label("NO_SUCH_KEY").text);
        Assert.Equal("ENG", LocalizationManager.CurrentLanguage());
    }

    [Fact]
    public void KeysBuiltFromEnumNamesAreInTheTable()
    {
        SceneKit.Fresh();
        TaskDataTests.MakeManagers(0, 0);

        // Each RobotState name is used as a key as it stands. A "[" in the result would mean the
        // key is missing.
        foreach (RobotState state in Enum.GetValues(typeof(RobotState)))
            Assert.DoesNotContain("[", LocalizationManager.OnGetValue(state.ToString()));
        // KeyFunction names are upper-cased before lookup, and Null is skipped.
        foreach (KeyFunction func in Enum.GetValues(typeof(KeyFunction)))
            if (func != KeyFunction.Null)
                Assert.DoesNotContain("[", LocalizationManager.OnGetValue(func.ToString().ToUpper()));
        foreach (string key in new[] { "MAIN_ON", "MAIN_OFF", "MAIN_LOW", "MAIN_MED", "MAIN_HIGH", "LEFT", "RIGHT", "UP", "DOWN" })
            Assert.DoesNotContain("[", LocalizationManager.OnGetValue(key));
    }
}
