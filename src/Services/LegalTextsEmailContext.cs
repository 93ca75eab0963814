/*
 * Plain settable holder pairing an order with store and language ids and pending state.
 */
using System;
using Nop.Core.Domain.Orders;

namespace MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Services;

public class LegalTextsEmailContext
{
    public Order Order { get; set; }
    public int StoreId { get; set; }
    public int LanguageId { get; set; }
    public bool Pending { get; set; }
    /// <summary>
    /// Left unset, this is DateTime.MinValue.
    /// </summary>
    public DateTime PendingSinceUtc { get; set; }
}
