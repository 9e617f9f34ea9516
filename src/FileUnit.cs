    /// <summary>
    /// 文件单元 - 除了当前目录的，其他都是相对正确路径
    /// </summary>
    public class FileUnit
    {
        public string name;
        public string fullPath;
        public string relativePath;

        /// <summary>
        /// Leaves name and both path fields null until they are assigned.
        /// </summary>
        public FileUnit() { }


    }
