/*
 * Each Copy overload builds a new list holding the Clone result of every item, in the same order.
 * Adding items to or removing items from the copy leaves the source list unchanged; how
 * independent the items are depends on each type's Clone.
 */
using System.Collections.Generic;
using ralmeVio.CMS.Data.Entities;

namespace ralmeVio.CMS
{
    public static class ListExtenssions
    {
        /// <summary>
        /// An empty source gives an empty list; a null source throws when foreach starts.
        /// </summary>
        public static List<Setting> Copy(this List<Setting> toCopy)
        {
            List<Setting> settings = new List<Setting>();
            foreach (Setting item in toCopy)
            {
                settings.Add(item.Clone());
            }
            return settings;
        }

        public static List<SettingModel> Copy(this List<SettingModel> toCopy)
        {
            List<SettingModel> settings = new List<SettingModel>();
            foreach (SettingModel item in toCopy)
            {
                settings.Add(item.Clone());
            }
            return settings;
        }

        public static List<PropertyWebsite> Copy(this List<PropertyWebsite> toCopy)
        {
            List<PropertyWebsite> list = new List<PropertyWebsite>();
            foreach (PropertyWebsite item in toCopy)
            {
                list.Add(item.Clone());
            }
            return list;
        }

        public static List<AdminSetting> Copy(this List<AdminSetting> toCopy)
        {
            List<AdminSetting> settings = new List<AdminSetting>();
            foreach (AdminSetting item in toCopy)
            {
                settings.Add(item.Clone());
            }
            return settings;
        }
    }
}
