namespace CD34_Update_Tool
{
    class Config
    {
        /// <summary>
        /// 升级文件位置
        /// </summary>
        public static string UpdateFilePath;

                /// <summary>
        /// 固件版本
        /// </summary>
        public static string InternalVersion1 = "CD34 1.0.0.160";
        public static string InternalVersion2 = "CD34 2.0.0.160";
            
                
        /// <summary>
        /// 目标服务UUID
        /// </summary>
        public static string serviceUuid = "e600";
        /// <summary>
        /// 写特征UUID
        /// </summary>
        public static string characUuid_receive = "e602";
        /// <summary>
        /// 通知特征UUID
        /// </summary>
        public static string characUuid_notify = "e601";
        /// <summary>
        /// 通知模式
        /// </summary>
        public static int mode = 2;
    }
}
