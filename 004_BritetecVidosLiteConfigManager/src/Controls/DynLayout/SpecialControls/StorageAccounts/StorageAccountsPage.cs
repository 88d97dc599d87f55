/*
 * The
 * slave controls of the storage accounts page by tag. A slave registers under its tag name
 * ("cm:URL", "cm:Check", ...); a tag without a registered slave (e.g. LAST) gives a control without
 * a GUI, so the page's loops over all tags can set it like the others. Which tags an account
 * type shows follows the fields each type needs (FTP: server, login, path, encryption; Dropbox:
 * path and authentication; Amazon S3: URL, keys, bucket, region; Amazon Kinesis: keys, region,
 * stream); Type and AccountName belong to every type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls;
using TagID = Britetec.VidosLite.ConfigManager.DynLayout.StorageAccounts.TagID;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.StorageAccounts
{
    public class StorageAccountsPage
    {
        private readonly Dictionary<string, IDynControl> m_controlsByKey;
        private readonly Dictionary<TagID, IDynControl> m_unregistered = new Dictionary<TagID, IDynControl>();

        private static readonly Dictionary<ConfAccountSettingsTypeEn, TagID[]> s_tagsByAccount = new Dictionary<ConfAccountSettingsTypeEn, TagID[]>
        {
            { ConfAccountSettingsTypeEn.None, new TagID[0] },
            { ConfAccountSettingsTypeEn.FTP, new[] { TagID.URL, TagID.UserName, TagID.Password, TagID.Path, TagID.Encryption, TagID.MaxBitrate, TagID.Check } },
            { ConfAccountSettingsTypeEn.Dropbox, new[] { TagID.Path, TagID.MaxBitrate, TagID.Authentication, TagID.Check } },
            { ConfAccountSettingsTypeEn.AmazonS3, new[] { TagID.URL, TagID.AccessKey, TagID.AccessKeySecret, TagID.BucketName, TagID.Region, TagID.Path, TagID.CameraID, TagID.FileDuration, TagID.MaxBitrate } },
            { ConfAccountSettingsTypeEn.AmazonKinesis, new[] { TagID.AccessKey, TagID.AccessKeySecret, TagID.Region, TagID.StreamName, TagID.CameraID } },
        };

        public StorageAccountsPage(Dictionary<string, IDynControl> controlsByKey)
        {
            m_controlsByKey = controlsByKey;
        }

        public IDynControl this[TagID tag]
        {
            get
            {
                IDynControl ctrl;
                if (m_controlsByKey.TryGetValue(tag.ToString(), out ctrl))
                    return ctrl;
                if (!m_unregistered.TryGetValue(tag, out ctrl))
                    m_unregistered[tag] = ctrl = new DummyDynControl();
                return ctrl;
            }
        }

        public IDynControl Check
        {
            get { return this[TagID.Check]; }
        }

        public IDynControl Authentication
        {
            get { return this[TagID.Authentication]; }
        }

        /// <summary>The registered controls of an account type (always with Type and AccountName).</summary>
        public Dictionary<TagID, IDynControl> GetControlsByAccount(ConfAccountSettingsTypeEn account)
        {
            TagID[] tags;
            if (!s_tagsByAccount.TryGetValue(account, out tags))
                tags = new TagID[0];
            return new[] { TagID.Type, TagID.AccountName }.Concat(tags)
                .Where(IsRegistered)
                .ToDictionary(t => t, t => this[t]);
        }

        private bool IsRegistered(TagID tag)
        {
            return m_controlsByKey.ContainsKey(tag.ToString());
        }

        /// <summary>Every registered control of the page except those of the given tags.</summary>
        public IEnumerable<IDynControl> All(params TagID[] except)
        {
            return Enum.GetValues(typeof(TagID)).Cast<TagID>()
                .Where(t => !except.Contains(t) && IsRegistered(t))
                .Select(t => this[t]).ToList();
        }
    }
}
