/*
 * Copies property values by name from one object to another, whose type may differ, using
 * reflection.
 */
namespace MyLibrary
{
    /// <summary>
    /// 物件擴充
    /// </summary>
    public static class ObjectExt
    {
        /// <summary>
        /// 將來源物件的屬性值複製到目標物件的同名屬性
        /// </summary>
        /// <param name="pTarget">目標物件</param>
        /// <param name="pSource">來源物件</param>
        public static void SetValue(object pTarget, object pSource)
        {
            foreach (var jSourceProperty in pSource.GetType().GetProperties())
            {
                var jTargetProperty = pTarget.GetType().GetProperty(jSourceProperty.Name);
                // A source property is skipped when the target has no property of that name or
                // that property is read-only. Values are not converted, so a same-named property
                // of an incompatible type makes SetValue throw.
                if (jSourceProperty.CanRead && jTargetProperty != null && jTargetProperty.CanWrite)
                    jTargetProperty.SetValue(pTarget, jSourceProperty.GetValue(pSource));
            }
        }
    }
}
