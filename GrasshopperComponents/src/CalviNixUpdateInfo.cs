using System;
using System.Drawing;
using Grasshopper.Kernel;
using GrasshopperComponents.Properties;

namespace GrasshopperComponents
{
    /// <summary>
    /// This is assembly metadata read by Grasshopper. The version string is taken from the compiled
    /// assembly. The plugin GUID must stay fixed across builds.
    /// </summary>
    public class CalviNixUpdateInfo : GH_AssemblyInfo
    {
        // 1. Название плагина
        public override string Name => "CalviNix";

        // 2. Краткое описание плагина
        public override string Description => "A toolkit for architects and designers at the Contoso architectural studio.";

        // 3. Уникальный GUID плагина (генерируется один раз для новых плагинов)
        public override Guid Id => new Guid("4e38c9d2-3d6f-45a7-8698-d5f74ead936e");

        // 4. Текущая версия плагина
        public override string AssemblyVersion => this.GetType().Assembly.GetName().Version.ToString();

        // 5. Автор плагина
        public override string AuthorName => "RentaDex";

        // 6. Контактная информация автора
        public override string AuthorContact => "info@contoso.example";

        // Иконка плагина, отображаемая в менеджере компонентов
        public override Bitmap Icon => Resources.PluginIcon;
    }
}
