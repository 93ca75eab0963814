/*
 * Adds the plugin's licence message, when there is one, to the admin system warnings, prefixed
 * with the plugin name and not HTML-encoded.
 */
using Nop.Services.Events;
using Nop.Web.Areas.Admin.Models.Common;

namespace MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts;

/// <summary>
/// Adds the licence message to the admin system warnings
/// </summary>
public class SystemWarningCreatedEventConsumer : IConsumer<SystemWarningCreatedEvent>
{
    private readonly TestDataPlugin _testDataPlugin;

    public SystemWarningCreatedEventConsumer(TestDataPlugin testDataPlugin)
    {
        _testDataPlugin = testDataPlugin;
    }

    public async Task HandleEventAsync(SystemWarningCreatedEvent eventMessage)
    {
        var warningMsg = await _testDataPlugin.GetMessageAboutLicenceAsync();
        // A null or empty message means no warning is added.
        if (string.IsNullOrEmpty(warningMsg))
            return;

        //add a warning to the system
        eventMessage.SystemWarnings.Add(new SystemWarningModel
        {
            Level = SystemWarningLevel.CopyrightRemovalKey,
            Text = $"{PluginLog.SystemName}: {warningMsg}",
            DontEncode = true
        });
    }
}
