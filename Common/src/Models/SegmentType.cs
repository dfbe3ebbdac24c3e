namespace Common.Models
{
    /// <summary>
    /// Тип сегмента при делении длины: панель или зазор между панелями
    /// </summary>
    public enum SegmentType
    {
        Fill,
        Gap
    }
}
