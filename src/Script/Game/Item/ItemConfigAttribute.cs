/*
 * Fills fields marked with this attribute from per-level item data. Configure walks the target's
 * instance fields and, for each marked one, asks GetValue for the number stored under the
 * attribute's Param for the given item id. GetValue returns null unless an acquired item matches
 * both id and Param, and otherwise reads the value from the database at that item's level.
 */
using System;
using System.Linq;
using System.Reflection;
using SeldaVan;

/// <summary>
/// Value defined as attribute will trigger item config manger's set method
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class ItemConfigAttribute : Attribute
{
    public string Param;

    public static void Configure(object target, int id)
    {
        var fields = target.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public |
                                                BindingFlags.FlattenHierarchy);
        foreach (var field in fields)
        {
            var attr = Attribute.GetCustomAttribute(field, typeof(ItemConfigAttribute));
            if (attr != null)
            {
                var att = attr as ItemConfigAttribute;
                var val = GetValue(id, att.Param);
                if (val != null)
                {
                    // Convert.ChangeType turns the double into the field's type, so an int field
                    // given 2.6 becomes 3; a null result leaves the field unchanged.
                    field.SetValue(target, Convert.ChangeType(val.Value, field.FieldType));
                }
            }
        }
    }

    /// <summary>
    /// return item with parm's value is null if item is not own or item is not configured 
    /// </summary>
    public static double? GetValue(int id, string key)
    {
        double? val = null;
        if (PlayerAbility.AquiredItemList.Where(m => m.Id.Equals(id) && m.Param.Equals(key)).Any())
        {
            var item = PlayerAbility.AquiredItemList.Where(m => m.Id.Equals(id) && m.Param.Equals(key)).First();
            var safeKey = key.Replace("'", "''");
            var sql =
                $"select value from item_level_cost " +
                $"where id = '{id}' and field = '{safeKey}' and level = {item.Level}";
            DbUtil.active?.Read(sql, reader => { val = reader.GetDouble(0); });
        }

        return val;
    }
}
