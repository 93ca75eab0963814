// Stand-in for nopCommerce (Nop.Core.Domain): the entities and settings the plugin reads and writes.
using Nop.Core.Configuration;

namespace Nop.Core.Domain.Cms
{
    public class WidgetSettings : ISettings
    {
        public List<string> ActiveWidgetSystemNames { get; set; } = new();
    }
}

namespace Nop.Core.Domain.Common
{
    public class GenericAttribute : BaseEntity
    {
        public string KeyGroup { get; set; }
        public string Key { get; set; }
        public string Value { get; set; }
    }
}

namespace Nop.Core.Domain.Localization
{
    public class Language : BaseEntity
    {
        public string Name { get; set; }
        public string LanguageCulture { get; set; }
        public string UniqueSeoCode { get; set; }
        public bool Published { get; set; }
        public int DisplayOrder { get; set; }
    }

    public class LocaleStringResource : BaseEntity
    {
        public int LanguageId { get; set; }
        public string ResourceName { get; set; }
        public string ResourceValue { get; set; }
    }

    public class LocalizedProperty : BaseEntity
    {
        public int EntityId { get; set; }
        public int LanguageId { get; set; }
        public string LocaleKeyGroup { get; set; }
        public string LocaleKey { get; set; }
        public string LocaleValue { get; set; }
    }

    public class LocalizationSettings : ISettings
    {
        public bool SeoFriendlyUrlsForLanguagesEnabled { get; set; }
    }
}

namespace Nop.Core.Domain.Media
{
    public class Download : BaseEntity
    {
        public Guid DownloadGuid { get; set; }
        public byte[] DownloadBinary { get; set; }
        public string ContentType { get; set; }
        public string Filename { get; set; }
        public string Extension { get; set; }
        public bool IsNew { get; set; }
    }
}

namespace Nop.Core.Domain.Messages
{
    /// <summary>
    /// QueuedEmail here lacks most of nopCommerce's fields, such as the email account, the priority
    /// and the sent date.
    /// </summary>
    public class QueuedEmail : BaseEntity
    {
        public string To { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public int AttachedDownloadId { get; set; }
        public string AttachmentFilePath { get; set; }
        public string AttachmentFileName { get; set; }
        public DateTime CreatedOnUtc { get; set; }
    }

    public class MessageTemplate : BaseEntity
    {
        public string Name { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
    }

    public static class MessageTemplateSystemNames
    {
        public const string OrderCompletedCustomerNotification = "OrderCompleted.CustomerNotification";
    }
}

namespace Nop.Core.Domain.Orders
{
    /// <summary>
    /// Only three of the many properties of nopCommerce's Order are present here.
    /// </summary>
    public class Order : BaseEntity
    {
        public int StoreId { get; set; }
        public int CustomerLanguageId { get; set; }
        public string CustomOrderNumber { get; set; }
    }
}

namespace Nop.Core.Domain.ScheduleTasks
{
    public class ScheduleTask : BaseEntity
    {
        public string Name { get; set; }
        public int Seconds { get; set; }
        public string Type { get; set; }
        public bool Enabled { get; set; }
        public bool StopOnError { get; set; }
    }
}

namespace Nop.Core.Domain.Stores
{
    public class Store : BaseEntity
    {
        public string Name { get; set; }
        public string Url { get; set; }
        public int DefaultLanguageId { get; set; }
    }

    public class StoreMapping : BaseEntity
    {
        public int EntityId { get; set; }
        public string EntityName { get; set; }
        public int StoreId { get; set; }
    }
}

namespace Nop.Core.Domain.Seo
{
    public class UrlRecord : BaseEntity
    {
        public int EntityId { get; set; }
        public string EntityName { get; set; }
        public string Slug { get; set; }
        public int LanguageId { get; set; }
    }
}

namespace Nop.Core.Domain.Topics
{
    /// <summary>
    /// Topic here lacks fields that nopCommerce's Topic has, such as IncludeInTopMenu and the meta
    /// fields.
    /// </summary>
    public class Topic : BaseEntity
    {
        public string SystemName { get; set; }
        public string Title { get; set; }
        public string Body { get; set; }
        public bool Published { get; set; }
        public bool AccessibleWhenStoreClosed { get; set; }
        public bool IncludeInSitemap { get; set; }
        public int DisplayOrder { get; set; }
        public int TopicTemplateId { get; set; }
        public bool LimitedToStores { get; set; }
    }

    public class TopicTemplate : BaseEntity
    {
        public string Name { get; set; }
        public string ViewPath { get; set; }
    }
}
