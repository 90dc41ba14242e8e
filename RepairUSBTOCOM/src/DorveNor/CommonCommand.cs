/*
 * Builds the byte frames a host sends to the printer to run maintenance commands and to read or
 * write its settings, and checks the short status replies to setting writes. Every frame starts
 * with the same two escape bytes and the ASCII pair AX, then a tag that selects the frame kind,
 * then a payload. Text payloads begin with "CMD " and are followed by CR LF, while the numeric-key
 * frames put CR LF before their binary level, key and length fields. The numeric ParaKey constants
 * fit GetCommand_GetKey and GetCommand_SetKey, the Do_ strings fit GetCommand_Do, and the Param_
 * strings fit GetCommand_GetVal and GetCommand_SetVal. All builders are static and read the same
 * private static byte arrays without writing them, so they need no set-up and can be called in any
 * order.
 */
using System;  
using System.Text;  
  
namespace DorveNor  
{  
    /// <summary>  
    /// 通用命令  
    /// </summary>  
    public class CommonCommand  
    {  
        #region const define  
  
        /// <summary>
        /// Text prefixes for a request style separate from the binary frames built below; the note
        /// on key 130 shows the GET prefix followed by a JSON object naming param_key. No builder
        /// in this class inserts them into a frame.
        /// </summary>
        public const string ZZZSETMACH = "ZZZSETMACH";  
        public const string ZZZGETMACH = "ZZZGETMACH";  
  
        /// 参数加密密钥（只能单向写入）  
        public const ushort ParaKey_private_key = 443;  
  
        /// 打印机序列号  
        public const ushort ParaKey_sn_number = 1;  
  
        /// 主板硬件编码  
        public const ushort ParaKey_board_id = 2;  
  
        /// 厂商名称  
        public const ushort ParaKey_manu_name = 3;  
  
        /// 打印机型号展示名,长度（0~80）  
        public const ushort ParaKey_printer_name = 4;  
  
        /// 主板硬件版本  
        public const ushort ParaKey_board_version = 5;  
  
        /// <summary>
        /// Keys are grouped by hundreds: 1 to 6 for identity, 100 to 140 for communication, 200 to
        /// 244 for paper handling and printing, 300 to 323 for text and page layout, and 400 to 448
        /// for device settings. Every value is distinct and fits the UInt16 that GetCommand_GetKey
        /// and GetCommand_SetKey take, where it goes out as two bytes.
        /// </summary>
        public const ushort ParaKey_assets_id = 6;  
  
        /// 色带序列号  
        public const ushort ParaKey_ribbon_manu_id = 446;  
  
        /// 动态DHCP请求开关(预留)  
        public const ushort ParaKey_dhcpenable = 100;  
  
        /// ip地址  
        public const ushort ParaKey_ipaddr = 101;  
  
        /// 子网掩码  
        public const ushort ParaKey_subnetmask = 102;  
  
        /// 网关  
        public const ushort ParaKey_gateway = 103;  
  
        /// <summary>  
        /// BT蓝牙名称  
        /// </summary>  
        public const ushort ParaKey_bt_name = 104;  
  
        /// <summary>  
        /// BT蓝牙配对密码  
        /// </summary>  
        public const ushort ParaKey_bt_pwd = 105;  
  
        /// <summary>  
        /// BT蓝牙配对密码开关  
        /// </summary>  
        public const ushort ParaKey_bt_pwd_require = 106;  
  
        /// <summary>  
        /// BT蓝牙MAC地址  
        /// </summary>  
        public const ushort ParaKey_bt_mac = 107;  
  
        /// <summary>  
        /// 串口波特率  
        /// </summary>  
        public const ushort ParaKey_uart_baudrate = 108;  
  
        /// <summary>  
        /// 校验位  
        /// 传com-parity参数  
        /// 0 = 默认配置  
        /// 1 = 偶校验  
        /// 2 = 奇校验  
        /// 3 = 固定1  
        /// 4 = 固定0  
        /// 无校验  
        /// </summary>  
        public const ushort ParaKey_uart_parity = 109;  
  
        /// <summary>  
        /// 停止位  
        /// 传com-bit参数  
        /// </summary>  
        public const ushort ParaKey_uart_stopbits = 110;  
  
        /// 串口数据位  
        public const ushort ParaKey_uart_databits = 111;  
  
        /// 串口通讯流控方式  
        public const ushort ParaKey_uart_flow_mode = 112;  
  
        /// <summary>  
        /// 以太网MAC地址  
        /// 6byte mac  
        /// </summary>  
        public const ushort ParaKey_eth_mac = 113;  
  
        /// <summary>  
        /// USB通讯模式：  
        /// 0   多接口  
        /// 1   驱动模式  
        /// 2   扫描模式  
        /// 备注：掉电或者复位后生效  
        /// </summary>  
        public const ushort ParaKey_usb_interface_select = 114;  
  
        /// <summary>  
        /// 蓝牙兼容、优化微信打印，  
        /// 0，默认关闭，  
        /// 1，启动  
        /// </summary>  
        public const ushort ParaKey_bt_support_weixin = 115;  
  
        /// <summary>  
        /// 蓝牙名称备份，  
        /// 0-19 byte ，> 1，备份-1时，将遵循蓝牙名字前缀模式  
        /// 否则上一次设置的备份蓝牙名、  
        /// </summary>  
        public const ushort ParaKey_bt_name_backup = 116;  
  
        /// <summary>  
        /// 是否允许动态修改蓝牙名称  
        /// 1, 允许； 0，不允许  
        /// </summary>  
        public const ushort ParaKey_bt_name_changeable = 117;  
  
        /// <summary>  
        /// 蓝牙经典蓝牙多连接开关  
        /// 1，允许，  
        /// 0，不允许  
        /// </summary>  
        public const ushort ParaKey_bt_multiconn = 118;  
  
        /// <summary>  
        /// 蓝牙快速通道开关  
        /// 1，允许，  
        /// 0，不允许  
        /// </summary>  
        public const ushort ParaKey_bt_svcmask = 119;  
  
        /// <summary>  
        /// WIFI工作使能模式：  
        /// AP模式 = 1，  
        /// STA模式 = 2，  
        /// AP+STA模式 = 3，  
        /// 关闭wifi模式 = 0  
        /// 备注：掉电或者复位后生效  
        /// </summary>  
        public const ushort ParaKey_wifi_mode = 120;  
  
        /// <summary>  
        /// wifi工作模式下，根据 custom_close开关选择是否启用wifi配对时密码验证：  
        /// 0 = 关闭，  
        /// 1 = 开启  
        /// </summary>  
        public const ushort ParaKey_wifi_pwd_require = 121;  
  
        /// <summary>  
        /// wifi 工作于AP模式时，名称配置，0-19 byte，utf8字符串  
        /// 备注：掉电或者复位后生效  
        /// </summary>  
        public const ushort ParaKey_wifi_ap_ssid = 122;  
  
        /// <summary>  
        /// wifi 工作于AP模式时， 密码配置，0-8 byte，utf8字符串  
        /// 备注：  
        /// 1、wifi_pwd_require = 0时，该值为空，  
        /// 2、wifi_pwd_require = 1时， 长度小于8位用空格补齐到8位，  
        /// 3、wifi 工作于STA模式时，ssid指定wifi连接的路由器名称，  
        /// 4、密码指定wifi连接路由器密码  
        /// </summary>  
        public const ushort ParaKey_wifi_ap_pwd = 123;  
  
        /// wifi工作于STA模式时，ssid指定wifi连接的路由器的名称  
        public const ushort ParaKey_wifi_sta_ssid = 124;  
  
        /// wifi工作于STA模式时，密码指定wifi连接路由器密码  
        public const ushort ParaKey_wifi_sta_pwd = 125;  
  
        /// <summary>  
        /// wifi 连接路由器时使用的channel（AP/STA混合模式使用的channel）  
        /// 备注：掉电或者复位后生效  
        /// APSTA 模式需满足条件： AP热点与Station共用一个信道，如果路由器和设备需连接的热点信道不同，那APSTA模式会被切换到Station模式。  
        /// </summary>  
        public const ushort ParaKey_wifi_channel = 126;  
  
        /// 蓝牙版本  
        public const ushort ParaKey_bt_version = 127;  
  
        /// <summary>  
        /// ap模式下网关ip  
        /// AP模式的IP地址：  
        /// AP模式下：  
        /// (1)ip = 192.168.103.126  
        /// (2)子网掩码=255.255.255.0  
        /// (3)网关 = 192.168.103.1  
        /// </summary>  
        public const ushort ParaKey_wifi_ap_ip = 128;  
  
        /// <summary>  
        /// station模式下wifi的ip  
        /// </summary>  
        public const ushort ParaKey_wifi_sta_ip = 129;  
  
        /// 只读参数，命令获取 : ZZZGETMACH{"param_key":130}  
        public const ushort ParaKey_wifi_dhcp_enable = 130;  
  
        /// <summary>  
        /// 以太网开关  
        /// 0:关闭  
        /// 1：打开  
        /// </summary>  
        public const ushort ParaKey_eth_switch = 131;  
  
        /// <summary>  
        /// wifi开关  
        /// 0:wifi开关 0:表示所有wifi 无效（最终控制参考），  
        /// 1:对应wifi模式wifi_mode,为smart和custom都有效。  
        /// </summary>  
        public const ushort ParaKey_wifi_switch = 132;  
  
        /// <summary>  
        /// 获取/设置wifi sta模式下的路由器地址  
        /// </summary>  
        public const ushort ParaKey_wifi_gatew = 133;  
  
        /// <summary>  
        /// 获取/设置wifi sta模式下的子网掩码，ascii（例如：“255.255.255.0”）  
        /// </summary>  
        public const ushort ParaKey_wifi_netmask = 134;  
  
        /// <summary>  
        /// 获取/设置目标服务器ip地址。  
        /// 以太网或者wifi模式-只能作为tcp客户端时有效  
        /// </summary>  
        public const ushort ParaKey_tcpserver_ipaddr = 135;  
  
        /// <summary>  
        /// 获取/设置目标服务器端口。  
        /// 以太网或wifi模式-只能作为tcp客户端时有效  
        /// </summary>  
        public const ushort ParaKey_tcpserver_port = 136;  
  
        /// 获取/设置com接口选择  
        public const ushort ParaKey_com_port_select = 137;  
  
        /// <summary>  
        /// 获取/设置蓝牙开关  
        /// 0,表示BT无效  
        /// 1，表示BT模式为：classic  
        /// 2，表示BT模式为：Ble  
        /// 3，表示BT模式为：ALL (classic +BLE)  
        /// </summary>  
        public const ushort ParaKey_bt_switch = 138;  
  
        /// 获取/设置蓝牙主机的设备类型  
        public const ushort ParaKey_bt_class_of_devic = 139;  
  
        /// 蓝牙ble密码验证，0：不启用，1，启用蓝牙ble配对密码验证  
        public const ushort ParaKey_bt_ble_pwd_require = 140;  
  
        /// <summary>  
        /// TPH进纸孔感器值  
        /// 要求 提供设置接口，以便用户修改和恢复  
        /// </summary>  
        public const ushort ParaKey_ad_paper_in = 200;  
        /// <summary>
        /// Like every key here this is only a number. The value bytes a caller passes to
        /// GetCommand_SetKey are not checked against the key, so this class applies no per-key
        /// type, length or range rule.
        /// </summary>
        public const ushort ParaKey_mark_width = 201;  
  
        /// <summary>  
        /// 打印速度  
        /// </summary>  
        public const ushort ParaKey_print_speed = 202;  
  
        /// <summary>  
        /// 打印浓度  
        /// </summary>  
        public const ushort ParaKey_print_density = 203;  
        /// <summary>
        /// Keys 200 to 244 run without gaps. The device receives only the number and never the
        /// constant's name, so a new key needs an unused number, and renaming a constant changes
        /// nothing on the wire.
        /// </summary>
        public const ushort ParaKey_print_width = 204;  
        public const ushort ParaKey_cut_mode = 205;  
        public const ushort ParaKey_paper_mode = 206;  
        public const ushort ParaKey_position_to_print = 207;  
  
        public const ushort ParaKey_position_to_cut = 208;  
  
        public const ushort ParaKey_power_on_action = 209;  
  
        /// 进纸距离门限（超过这个距离还没有走到位置就是走纸失败,联系结构专门测试好设置门限）  
        public const ushort ParaKey_max_feed_length = 210;  
  
        /// 标签定位模式下，门限值 0,没有效果  
        /// 有效值为 0 ~ 10,默认为 5;  
        public const ushort ParaKey_locat_res_index = 211;  
  
        /// <summary>  
        /// 标签定位模式下，300~450：表示250ms~400ms对应PWM占空比=(标定的300~450)/1000  
        /// </summary>  
        public const ushort ParaKey_locat_pwm_ratio = 212;  
  
        /// <summary>  
        /// 自动切纸开关（仅对于带切刀）  
        /// </summary>  
        public const ushort ParaKey_cut_enable = 213;  
  
        /// <summary>  
        /// 开盖上纸走纸开关  
        /// </summary>  
        public const ushort ParaKey_auto_line_feed = 214;  
        /// <summary>
        /// Keys 215 and 216 continue the consecutive 200 block, and 217 to 219 follow directly.
        /// </summary>
        public const ushort ParaKey_feed_after_cover_in = 215;  
        public const ushort ParaKey_print_resolution = 216;  
  
        public const ushort ParaKey_autocutting_closing_cover = 217;  
        public const ushort ParaKey_autocutting_power_on = 218;  
        public const ushort ParaKey_cut_buzzer_enable = 219;  
  
        /// 小票脉冲宽度比  
        public const ushort ParaKey_receipt_pwm_ratio = 220;  
  
        /// 纸长度  
        public const ushort ParaKey_paper_length = 221;  
        public const ushort ParaKey_front_sns_ad = 222;  
        public const ushort ParaKey_heat_table_index = 223;  
  
        /// <summary>  
        /// 自动上墨带到标签或者定界标纸前等待的进纸行数  
        /// </summary>  
        public const ushort ParaKey_pre_feed_line = 224;  
        /// <summary>
        /// Key 225 is a separate key from ParaKey_locat_pwm_ratio (212). The suffix links them only
        /// by name, and each is read or written by its own number.
        /// </summary>
        public const ushort ParaKey_locat_pwm_ratio_1 = 225;  
        public const ushort ParaKey_paper_ad = 226;  
        public const ushort ParaKey_mark_length = 227;  
        public const ushort ParaKey_paper_black_ad = 228;  
  
        /// <summary>
        /// Keys 229 to 231 continue the 200 block in order. Key 231 is a separate number from
        /// ParaKey_paper_length (221).
        /// </summary>
        public const ushort ParaKey_paper_receipt_ad = 229;  
        public const ushort ParaKey_black_position = 230;  
        public const ushort ParaKey_paper_length_receipt = 231;  
  
        /// <summary>  
        /// 开闭盖纸动作  
        /// </summary>  
        public const ushort ParaKey_cut_after_cover_in = 232;  
  
        /// <summary>  
        /// 走纸模式，前进还是后退纸  
        /// </summary>  
        public const ushort ParaKey_paper_reduce_mode = 233;  
  
        /// <summary>  
        /// 开机走纸  
        /// </summary>  
        public const ushort ParaKey_feed_after_power_on = 234;  
  
        /// <summary>  
        /// 最大速度  
        /// </summary>  
        public const ushort ParaKey_maxspeed = 235;  
  
        /// <summary>  
        /// 重打禁用开关，值 可以是0 or  1，当是1时，重打命令无效  
        /// </summary>  
        public const ushort ParaKey_reprint_enable = 236;  
  
        /// <summary>  
        /// 取纸与箱纸检测PWM控制比例，值为0~100,其中0为取纸检测脉宽10us=1us+9us  
        /// </summary>  
        public const ushort ParaKey_fetch_pwm_ratio = 237;  
        /// <summary>
        /// Key 238 and ParaKey_paper_holder_width (239) are neighbouring but separate keys,
        /// addressed independently.
        /// </summary>
        public const ushort ParaKey_paper_width = 238;  
  
        /// <summary>  
        /// 打印机纸架宽度  
        /// </summary>  
        public const ushort ParaKey_paper_holder_width = 239;  
  
        public const ushort ParaKey_heat_time_ratio = 240;  
  
        /// <summary>  
        /// 开盖后纸张走动模式  
        /// </summary>  
        public const ushort ParaKey_act_after_cover_in = 241;  
  
        /// <summary>  
        /// 传感器开关  
        /// </summary>  
        public const ushort ParaKey_sns_switch = 242;  
  
        /// <summary>  
        /// 切刀到打印头距离  
        /// </summary>  
        public const ushort ParaKey_cutter_dis_offset = 243;  
  
        /// <summary>  
        /// 打印后的进纸长度  
        /// </summary>  
        public const ushort ParaKey_feed_after_print = 244;  
  
        /// <summary>  
        /// 中文模式  
        /// </summary>  
        public const ushort ParaKey_chinese_mode = 300;  
  
        /// <summary>  
        /// 主代码页  
        /// </summary>  
        public const ushort ParaKey_character_code_page = 301;  
  
        /// <summary>  
        /// 国际字符集  
        /// </summary>  
        public const ushort ParaKey_international_character = 302;  
  
        /// <summary>  
        /// 编码格式切换  
        /// 1, 默认UTF8编码，  
        /// 2, gbk编码，  
        /// 3，unicode 编码,  
        /// 4，程序底层自动判断  
        /// </summary>  
        public const ushort ParaKey_select_encode = 303;  
  
        /// <summary>  
        /// 阿拉伯文字打印方式  
        /// </summary>  
        public const ushort ParaKey_arabic_print_mode = 304;  
  
        /// <summary>  
        /// 页头多余边距  
        /// </summary>  
        public const ushort ParaKey_excessive_top_margin = 305;  
  
        /// <summary>  
        /// 页底多余边距  
        /// </summary>  
        public const ushort ParaKey_excessive_bottom_margin = 306;  
  
        /// <summary>  
        /// 行间距比例，以预定义行间距=64作为参考/40则为行距为80*(行间距设置值/64)，=40时行距为80*(40/64)=50  
        /// </summary>  
        public const ushort ParaKey_ratio_of_line_spacing = 307;  
  
        /// <summary>  
        /// 换行分行距比例，以预定行距为100作为参考，行间距=所定义行距值 *(换行分行距比例/100)  
        /// </summary>  
        public const ushort ParaKey_ratio_of_line_feeds = 308;  
  
        /// <summary>  
        /// 一维条码打印高度的比例(同上)，以预定行距为100作为参考，一维条码高度=100*(一维条码打印高度比例/100)  
        /// </summary>  
        public const ushort ParaKey_ratio_of_barcode_height = 309;  
  
        /// <summary>  
        /// 越文支持  
        /// </summary>  
        public const ushort ParaKey_viet_print_mode = 310;  
  
        /// 波斯语  
        public const ushort ParaKey_farsi_mode = 311;  
  
        /// <summary>  
        /// 指令集  
        /// topq = 0,  
        /// cf = 1,  
        /// jpos = 2,  
        /// zpl = 3  
        /// </summary>  
        public const ushort ParaKey_prn_protocol = 312;  
  
        /// <summary>  
        /// 当前打印模式  
        /// 页模式:    PageMode=1，  
        /// 行模式：   PageMode=0  
        /// </summary>  
        public const ushort ParaKey_print_mode = 313;  
  
        /// <summary>  
        /// 页模式下打印方向  
        /// </summary>  
        public const ushort ParaKey_page_rotation = 314;  
  
        /// <summary>  
        /// 起始坐标  
        /// </summary>  
        public const ushort ParaKey_prn_y_offset = 315;  
  
        /// <summary>  
        /// 起始坐标  
        /// </summary>  
        public const ushort ParaKey_prn_x_offset = 316;  
  
        /// <summary>
        /// Keys 317 to 319 sit between the page keys and the language keys. A value written to any
        /// of them goes out as whatever raw bytes the caller supplies, preceded by a one-byte
        /// length.
        /// </summary>
        public const ushort ParaKey_zpl_tilde_char = 317;  
        public const ushort ParaKey_zpl_caret_char = 318;  
        public const ushort ParaKey_zpl_limit_char = 319;  
  
        /// 老挝文  
        public const ushort ParaKey_lao_mode = 320;  
  
        /// 柬埔寨文  
        public const ushort ParaKey_khmer_mode = 321;  
  
        /// 大字符集  
        public const ushort ParaKey_character_code_page_big = 322;  
  
        /// 页模式镜像  
        public const ushort ParaKey_page_mirror = 323;  
  
        /// <summary>  
        /// 休眠时间  
        /// </summary>  
        public const ushort ParaKey_suspend_time = 400;  
  
        /// <summary>  
        /// 自动断电时间  
        /// </summary>  
        public const ushort ParaKey_power_off_time = 401;  
  
        /// <summary>  
        /// 菜单语言  
        /// </summary>  
        public const ushort ParaKey_menu_language = 402;  
  
        /// <summary>  
        /// 蜂鸣器开关  
        /// </summary>  
        public const ushort ParaKey_buzzer_enable = 403;  
  
        /// <summary>  
        /// 蜂鸣器音量  
        /// </summary>  
        public const ushort ParaKey_buzzer_volum = 404;  
  
        /// <summary>  
        /// 客户号  
        /// </summary>  
        public const ushort ParaKey_customer_id = 405;  
  
        /// <summary>  
        /// 是否强制客户ID修改  
        /// </summary>  
        public const ushort ParaKey_force_customer_id = 406;  
  
        /// <summary>  
        /// 厂商号  
        /// </summary>  
        public const ushort ParaKey_agency_id = 407;  
  
        /// <summary>  
        /// 是否绑定工程模式  
        /// 0=不绑定  
        /// 1=绑定  
        /// </summary>  
        public const ushort ParaKey_is_binded = 408;  
        /// <summary>
        /// Keys 409 and 410 continue the 400 block, which runs from 400 to 448 without gaps.
        /// </summary>
        public const ushort ParaKey_customer_country = 409;  
        public const ushort ParaKey_take_paper_detect_enable = 410;  
  
        /// 色带检测阈值  
        public const ushort ParaKey_rabbon_ad = 411;  
  
        /// <summary>  
        /// epson OPOS 指令集开关  
        /// </summary>  
        public const ushort ParaKey_epson_opos_flag = 412;  
  
        /// <summary>  
        /// 系统密码，主要用于工程模式 和烧录相关  
        /// </summary>  
        public const ushort ParaKey_sys_password = 413;  
  
        /// 背光  
        public const ushort ParaKey_backlight = 414;  
        public const ushort ParaKey_continue_mode_disable = 415;  
        public const ushort ParaKey_rm_motor_enable = 416;  
        public const ushort ParaKey_take_paper_detect_ad = 417;  
        public const ushort ParaKey_utf8_decode_enable = 418;  
  
        /// <summary>  
        /// 筒芯切纸自动识别使能  
        /// </summary>  
        public const ushort ParaKey_auto_rec_paper_enable = 419;  
        /// <summary>
        /// Keys 420 to 434 run consecutively and have no notes in this class. Their names are the
        /// only description given, and the device sees only the numbers.
        /// </summary>
        public const ushort ParaKey_screen_flash = 420;  
        public const ushort ParaKey_time_sync = 421;  
        public const ushort ParaKey_operation_mode = 422;  
        public const ushort ParaKey_key_sound = 423;  
        public const ushort ParaKey_time_mode = 424;  
        public const ushort ParaKey_notice_note = 425;  
        public const ushort ParaKey_tomato_work = 426;  
        public const ushort ParaKey_tomato_break = 427;  
        public const ushort ParaKey_alarm_delay = 428;  
        public const ushort ParaKey_alarm_delay_enable = 429;  
        public const ushort ParaKey_tomato_count = 430;  
        public const ushort ParaKey_bells_type = 431;  
        public const ushort ParaKey_alarm_bells_type = 432;  
        public const ushort ParaKey_setting_lock = 433;  
        public const ushort ParaKey_media_sensor = 434;  
  
        /// <summary>  
        /// 关机铃声开关  
        /// </summary>  
        public const ushort ParaKey_power_off_alarm = 435;  
  
        /// <summary>  
        /// 1，开启配对重启热点  
        /// 0，关闭  
        /// </summary>  
        public const ushort ParaKey_auto_form_switch = 436;  
  
        /// <summary>  
        /// 自定义码  
        /// </summary>  
        public const ushort ParaKey_customer_encode = 437;  
        /// <summary>
        /// Key 438 falls between the customer-code key (437) and the reference-voltage key (439) in
        /// the 400 sequence.
        /// </summary>
        public const ushort ParaKey_top_to_rfid = 438;  
  
        /// <summary>  
        /// 辅助传感器判断纸张种类的基准电压值  
        /// </summary>  
        public const ushort ParaKey_reference_voltage = 439;  
  
        /// <summary>  
        /// 内置文件名称  
        /// </summary>  
        public const ushort ParaKey_seclected_filename = 440;  
  
        /// <summary>  
        /// 通过蓝牙上报传感器状态的开启与关闭  
        /// </summary>  
        public const ushort ParaKey_status_upload_byBT_switch = 441;  
  
        /// 二维码最小版本  
        public const ushort ParaKey_min_QRversion_ch = 442;  
        /// <summary>
        /// Key 444 fills the gap between 443, declared at the top of the class, and 445. Key 446 is
        /// also declared near the top, so the 400 block is complete only when those earlier
        /// declarations are counted.
        /// </summary>
        public const ushort ParaKey_paper_near_end_enable = 444;  
        public const ushort ParaKey_tph_type_switch = 445;  
  
        /// 扫描模式枚举  
        public const ushort ParaKey_scan_type = 447;  
  
        /// 电动刀延迟时间毫秒  
        public const ushort ParaKey_dc_cutter_delay_ms = 448;  
        #endregion  
  
        #region 最新的2019年5月7日  
  
        /// <summary>  
        /// 字符转byte  
        /// </summary>  
        /// <param name="strHex"></param>  
        /// <returns></returns>  
        public static byte[] Hex2Byte(string strHex)  
        {  
            // Only ASCII spaces are removed. Separators such as dashes or colons stay in the
            // string and make byte.Parse throw a FormatException when a pair contains one. A null
            // argument throws from Replace before anything is parsed.
            strHex = strHex.Replace(" ", "");  
            // Integer division drops an odd trailing digit: "1B2" gives a single byte 0x1B, and
            // the 2 is never read. An empty string, or one made only of spaces, gives an empty
            // array.
            byte[] bRet = new byte[strHex.Length / 2];  
            for (int i = 0; i < bRet.Length; i++)  
            {  
                // The two characters starting at i*2 parse as one byte. HexNumber accepts both
                // letter cases, so "1b 1C" gives {0x1B, 0x1C}.
                bRet[i] = byte.Parse(strHex.Substring(i * 2, 2), System.Globalization.NumberStyles.HexNumber);  
            }  
            return bRet;  
        }  
  
        /// <summary>
        /// The Do_ strings fit GetCommand_Do, which puts "CMD " in front and encodes the result as
        /// UTF-8. For example, Do_continue becomes the 12 payload bytes "CMD continue" inside the
        /// frame.
        /// </summary>
        public const string Do_continue = "continue";  
  
        /// <summary>
        /// The space inside the constant is sent as written, so the payload is "CMD get_counter
        /// hour", which is 20 bytes. The get and clear variants share the words hour, cut, heat and
        /// feed.
        /// </summary>
        public const string Do_get_counter_hour = "get_counter hour";  
  
        public const string Do_get_counter_cut = "get_counter cut";  
  
        public const string Do_get_counter_heat = "get_counter heat";  
  
        public const string Do_get_counter_feed = "get_counter feed";  
  
        /// <summary>
        /// Each clear_counter string uses the same counter word as its get_counter partner, so the
        /// two families stay aligned: hour, cut, heat and feed.
        /// </summary>
        public const string Do_clear_counter_hour = "clear_counter hour";  
  
        public const string Do_clear_counter_cut = "clear_counter cut";  
  
        public const string Do_clear_counter_heat = "clear_counter heat";  
  
        public const string Do_clear_counter_feed = "clear_counter feed";  
  
        public const string Do_display_interface = "display_interface";  
  
        public const string Do_lan_initialize = "lan_initialize";  
  
        public const string Do_restart_wifi = "restart_wifi";  
  
        public const string Do_enter_ota = "enter_ota";  
  
        public const string Do_bt_enter_ota = "bt_enter_ota";  
  
        public const string Do_bt_enter_dfu = "bt_enter_dfu";  
  
        /// <summary>
        /// This is a composite format string. GetCommand_Do inserts its argument as is and does not
        /// expand braces inside it, so the placeholder has to be filled with string.Format before
        /// the call; otherwise the braces go out literally.
        /// </summary>
        public const string Do_stamp = "stamp{0}";  
  
        public const string Do_key_check = "key_check";  
  
        public const string Do_fetch_learn = "fetch_learn";  
  
        public const string Do_label_learn = "label_learn";  
  
        public const string Do_locat_learn = "locat_learn";  
  
        public const string Do_stripper_ad_learn = "stripper_ad_learn";  
  
        public const string Do_tph_r_detect = "tph_r_detect";  
  
        public const string Do_platen_sns_learn = "platen_sns_learn";  
  
        public const string Do_reset_printer = "reset_printer";  
  
        public const string Do_error_message = "error_message";  
  
        public const string Do_black_block = "black_block";  
  
        public const string Do_blackmark_learn = "blackmark_learn";  
  
        /// <summary>
        /// The string is sent byte for byte, so its exact spelling is part of the command. Changing
        /// it changes the bytes on the wire.
        /// </summary>
        public const string Do_configguration_page = "configguration_page";  
  
        public const string Do_libs_version_info = "libs_version_info";  
  
        public const string Do_bt_para_reset = "bt_para_reset";  
  
        public const string Do_rfid_print = "rfid_print";  
  
        public const string Do_factory_default = "factory_default";  
  
        public const string Do_rfid_calibrate = "rfid_calibrate";  
  
        public const string Do_save_param_zone = "save_param_zone";  
  
        public const string Do_clr_param_zone = "clr_param_zone";  
  
        public const string Do_unlock_para = "unlock_para";  
  
        public const string Do_cls_param = "cls_param";  
  
        /// <summary>  
        /// 执行一条指令  
        /// </summary>  
        /// <param name="strDoCommand"></param>  
        /// <returns></returns>  
        public static byte[] GetCommand_Do(string strDoCommand)  
        {  
            // Only the command text is encoded on each call. The head, AX, tag and CR LF come from
            // the static arrays and are copied unchanged.
            byte[] oComBytes = System.Text.Encoding.UTF8.GetBytes(string.Format("CMD {0}", strDoCommand));  
            // For Do_reset_printer the payload "CMD reset_printer" is 17 bytes, so the frame is 2
            // + 2 + 4 + 17 + 2 = 27 bytes.
            int nWholeLength = command_head.Length + command_other_head.Length + command_tail_1.Length + oComBytes.Length + command_tail_2.Length;  
            int nCurrent = 0;  
            byte[] byRet = new byte[nWholeLength];  
            // Each copy starts at nCurrent and then advances it by that part's length, so the
            // parts lie back to back in this order: head, AX, tag, text, CR LF.
            System.Array.Copy(command_head, 0, byRet, nCurrent, command_head.Length);  
            nCurrent += command_head.Length;  
            System.Array.Copy(command_other_head, 0, byRet, nCurrent, command_other_head.Length);  
            nCurrent += command_other_head.Length;  
            System.Array.Copy(command_tail_1, 0, byRet, nCurrent, command_tail_1.Length);  
            nCurrent += command_tail_1.Length;  
            System.Array.Copy(oComBytes, 0, byRet, nCurrent, oComBytes.Length);  
            nCurrent += oComBytes.Length;  
            // CR LF closes the frame. The final nCurrent update brings it to exactly nWholeLength,
            // so the parts summed for the length and the parts copied here must stay the same
            // list.
            System.Array.Copy(command_tail_2, 0, byRet, nCurrent, command_tail_2.Length);  
            nCurrent += command_tail_2.Length;  
            return byRet;  
        }  
  
        /// <summary>  
        /// 执行一条带参数的指令，byteDoParam为指令参数  
        /// </summary>  
        /// <param name="strDoCommand"></param>  
        /// <param name="byteDoParam"></param>  
        /// <returns></returns>  
        public static byte[] GetCommand_Do(string strDoCommand, byte[] byteDoParam)  
        {  
            byte[] oComBytes = System.Text.Encoding.UTF8.GetBytes(string.Format("CMD {0}", strDoCommand));  
            // The parameter's length is added to the same sum the one-argument overload uses. A
            // null byteDoParam throws at this point, before any array is allocated.
            int nWholeLength = command_head.Length + command_other_head.Length + command_tail_1.Length + oComBytes.Length + command_tail_2.Length + byteDoParam.Length;  
            int nCurrent = 0;  
            byte[] byRet = new byte[nWholeLength];  
            System.Array.Copy(command_head, 0, byRet, nCurrent, command_head.Length);  
            nCurrent += command_head.Length;  
            System.Array.Copy(command_other_head, 0, byRet, nCurrent, command_other_head.Length);  
            nCurrent += command_other_head.Length;  
            System.Array.Copy(command_tail_1, 0, byRet, nCurrent, command_tail_1.Length);  
            nCurrent += command_tail_1.Length;  
            System.Array.Copy(oComBytes, 0, byRet, nCurrent, oComBytes.Length);  
            nCurrent += oComBytes.Length;  
            System.Array.Copy(command_tail_2, 0, byRet, nCurrent, command_tail_2.Length);  
            nCurrent += command_tail_2.Length;  
            // The parameter bytes are appended after CR LF, raw and with no length field. A
            // zero-length array produces exactly the same frame as the one-argument overload.
            System.Array.Copy(byteDoParam, 0, byRet, nCurrent, byteDoParam.Length);  
            nCurrent += byteDoParam.Length;  
            return byRet;  
        }  
  
  
        /// <summary>  
        /// 获得指令集读取参数的方法  
        /// </summary>  
        /// <param name="byteParaLevel"></param>  
        /// <param name="intParaKey"></param>  
        /// <param name="byteParaLength"></param>  
        /// <returns></returns>  
        public static byte[] GetCommand_GetKey(byte byteParaLevel, UInt16 intParaKey, byte byteParaLength)  
        {  
            // BitConverter writes the key in the machine's byte order. On little-endian Windows,
            // key 443 (0x01BB) goes out as 0xBB then 0x01. CheckSetKeyStatus reads the key back
            // the same way, so both sides must keep using BitConverter.
            byte[] byTemp = System.BitConverter.GetBytes(intParaKey);  
            // The size is fixed: 2 head + 2 AX + 4 tag + 2 CR LF + 1 level + 2 key + 1 length = 14
            // bytes, for any key.
            int nWholeLength = command_head.Length + command_other_head.Length + command_tail_1_get.Length + command_tail_2.Length + 1 + byTemp.Length + 1;  
            int nCurrent = 0;  
            byte[] byRet = new byte[nWholeLength];  
            System.Array.Copy(command_head, 0, byRet, nCurrent, command_head.Length);  
            nCurrent += command_head.Length;  
            System.Array.Copy(command_other_head, 0, byRet, nCurrent, command_other_head.Length);  
            nCurrent += command_other_head.Length;  
            System.Array.Copy(command_tail_1_get, 0, byRet, nCurrent, command_tail_1_get.Length);  
            nCurrent += command_tail_1_get.Length;  
            // Unlike the text frames, this frame puts CR LF before the binary fields, so the
            // level, key and length bytes follow it.
            System.Array.Copy(command_tail_2, 0, byRet, nCurrent, command_tail_2.Length);  
            nCurrent += command_tail_2.Length;  
            // The level byte is passed through unchecked. It sits right after CR LF and just ahead
            // of the two key bytes.
            byRet[nCurrent] = byteParaLevel;  
            nCurrent++;  
            System.Array.Copy(byTemp, 0, byRet, nCurrent, byTemp.Length);  
            nCurrent += byTemp.Length;  
            // byteParaLength goes out unchanged as the last byte. A read frame carries no value
            // bytes.
            byRet[nCurrent] = byteParaLength;  
            nCurrent++;  
            return byRet;  
        }  
  
        /// <summary>  
        /// 获得指令集设置参数的方法  
        /// </summary>  
        /// <param name="byteParaLevel"></param>  
        /// <param name="intParaKey"></param>  
        /// <param name="byteParaValue"></param>  
        /// <returns></returns>  
        public static byte[] GetCommand_SetKey(byte byteParaLevel, UInt16 intParaKey, byte[] byteParaValue)  
        {  
            // The key bytes are produced the same way as in GetCommand_GetKey, so a read and a
            // write of the same key carry identical key bytes. CheckSetKeyStatus compares against
            // those same bytes.
            byte[] byTemp = System.BitConverter.GetBytes(intParaKey);  
            // The frame is 14 fixed bytes plus the value, so a 4-byte value gives an 18-byte
            // frame. A null byteParaValue throws here.
            int nWholeLength = command_head.Length + command_other_head.Length + command_tail_1_set.Length + command_tail_2.Length + 1 + byTemp.Length + 1 + byteParaValue.Length;  
            int nCurrent = 0;  
            byte[] byRet = new byte[nWholeLength];  
            System.Array.Copy(command_head, 0, byRet, nCurrent, command_head.Length);  
            nCurrent += command_head.Length;  
            System.Array.Copy(command_other_head, 0, byRet, nCurrent, command_other_head.Length);  
            nCurrent += command_other_head.Length;  
            System.Array.Copy(command_tail_1_set, 0, byRet, nCurrent, command_tail_1_set.Length);  
            nCurrent += command_tail_1_set.Length;  
            System.Array.Copy(command_tail_2, 0, byRet, nCurrent, command_tail_2.Length);  
            nCurrent += command_tail_2.Length;  
            byRet[nCurrent] = byteParaLevel;  
            nCurrent++;  
            System.Array.Copy(byTemp, 0, byRet, nCurrent, byTemp.Length);  
            nCurrent += byTemp.Length;  
            // The cast keeps only the low eight bits of the length. Up to 255 bytes the length
            // byte matches the value, but a 300-byte value is announced as 44 while all 300 bytes
            // are still copied after it.
            byRet[nCurrent] = (byte)byteParaValue.Length;  
            nCurrent++;  
            // The value bytes come last and are copied unchanged. An empty array gives a length
            // byte of 0, and the frame then ends at that byte.
            System.Array.Copy(byteParaValue, 0, byRet, nCurrent, byteParaValue.Length);  
            nCurrent += byteParaValue.Length;  
            return byRet;  
        }  
  
        /// <summary>  
        /// 获得指令集设置参数结果时的返回检查（带参数键）  
        /// </summary>  
        /// <param name="intParaKey"></param>  
        /// <param name="byteResultData"></param>  
        /// <returns></returns>  
        public static SetKeyStatus CheckSetKeyStatus(UInt16 intParaKey, byte[] byteResultData)  
        {  
            // The reply must be exactly three bytes: two for the key and one for the status. A
            // null, shorter or longer reply maps to LengthError without any byte being read.
            if (byteResultData == null || byteResultData.Length != 3)  
            {  
                return SetKeyStatus.LengthError;  
            }  
            // ToUInt16 reads bytes 0 and 1 in the same machine order that GetBytes wrote them in,
            // so an echo of the requested key compares equal to intParaKey.
            UInt16 byteKeyRef = System.BitConverter.ToUInt16(byteResultData, 0);  
            // A reply that names a different key yields KeyError before the status byte is
            // examined.
            if (byteKeyRef != intParaKey)  
            {  
                return SetKeyStatus.KeyError;  
            }  
            // The status byte is compared with each enum member's numeric value, and the first
            // match is returned. Any member can come back this way, including LengthError or
            // KeyError if the byte equals their value.
            foreach (SetKeyStatus item in Enum.GetValues(typeof(SetKeyStatus)))  
            {  
                if (byteResultData[2] == (int)item)  
                {  
                    return item;  
                }  
            }  
            // A status byte that matches no member's value gives ValueError.
            return SetKeyStatus.ValueError;  
        }  
  
        /// <summary>  
        /// 获得指令集设置参数结果时的返回检查  
        /// </summary>  
        /// <param name="byteResultData"></param>  
        /// <returns></returns>  
        public static SetKeyStatus CheckSetKeyStatus(byte[] byteResultData)  
        {  
            // This overload handles replies that carry only the status byte. Anything other than
            // exactly one byte is LengthError, and no key is compared.
            if (byteResultData == null || byteResultData.Length != 1)  
            {  
                return SetKeyStatus.LengthError;  
            }  
            // Matching works as in the keyed overload but uses byte 0. A value with no matching
            // member falls through to ValueError.
            foreach (SetKeyStatus item in Enum.GetValues(typeof(SetKeyStatus)))  
            {  
                if (byteResultData[0] == (int)item)  
                {  
                    return item;  
                }  
            }  
            return SetKeyStatus.ValueError;  
        }  
  
  
        /// <summary>
        /// The Param_ strings fit GetCommand_GetVal and GetCommand_SetVal, where they follow "CMD "
        /// as the parameter name. For example, Param_bat_ratio reads as "CMD bat_ratio".
        /// </summary>
        public const string Param_bat_ratio = "bat_ratio";  
  
        public const string Param_boot_version = "boot_version";  
  
        public const string Param_bt_get_version = "bt_get_version";  
  
        public const string Param_bt_svcmask = "bt_svcmask";  
  
        public const string Param_buffree_size = "buffree_size";  
  
        public const string Param_buzzer_volume = "buzzer_volume";  
  
        public const string Param_cgversion = "cgversion";  
  
        public const string Param_company = "company";  
  
        public const string Param_cutter_line = "cutter_line";  
  
        public const string Param_fetch_study_state = "fetch_study_state";  
  
        public const string Param_fetch_voltage = "fetch_voltage";  
  
        public const string Param_firmware_crc = "firmware_crc";  
  
        public const string Param_font_crc = "font_crc";  
  
        public const string Param_label_locat_param = "label_locat_param";  
  
        public const string Param_label_study_state = "label_study_state";  
  
        public const string Param_locat_learn_param = "locat_learn_param";  
  
        public const string Param_locate_voltage = "locate_voltage";  
  
        public const string Param_max_speed = "max_speed";  
  
        public const string Param_min_speed = "min_speed";  
  
        public const string Param_near_end_voltage = "near_end_voltage";  
  
        public const string Param_pack_length = "pack_length";  
  
        /// <summary>  
        /// TPH进纸孔感器值  
        /// </summary>  
        public const string Param_paper_ad = "paper_ad";  
  
        public const string Param_paper_ad_threshold = "paper_ad_threshold";  
  
        public const string Param_paper_voltage = "paper_voltage";  
  
        public const string Param_param_crc = "param_crc";  
  
        public const string Param_platen_sns_vol = "platen_sns_vol";  
  
        public const string Param_power_voltage = "power_voltage";  
  
        public const string Param_ppl = "ppl";  
  
        /// <summary>
        /// The text name print_width and the numeric key ParaKey_print_width (204) are likewise
        /// independent. One goes out as text through the Val builders, the other as two bytes
        /// through the Key builders.
        /// </summary>
        public const string Param_print_width = "print_width";  
  
        public const string Param_printer_name = "printer_name";  
  
        public const string Param_printer_version = "printer_version";  
  
        public const string Param_receipt_locat_param = "receipt_locat_param";  
  
        public const string Param_rfid_rssi = "rfid_rssi";  
  
        public const string Param_rfid_version = "rfid_version";  
  
        public const string Param_ribbon_voltage = "ribbon_voltage";  
  
        public const string Param_temp = "temp";  
  
        public const string Param_temp_reg_vol = "temp_reg_vol";  
  
        public const string Param_temperature = "temperature";  
  
        public const string Param_update_method = "update_method";  
  
        public const string Param_ack_printing_info = "ack_printing_info";  
          
        public const string Param_alarmtemp = "alarmtemp";  
  
        public const string Param_arabic_mode = "arabic_mode";  
          
        public const string Param_auto_wifi = "auto_wifi";  
  
        public const string Param_bm_param_WIE = "bm_param_WIE";  
  
        public const string Param_bt_multiconn = "bt_multiconn";  
          
        public const string Param_bt_port = "bt_port";  
          
        public const string Param_bt_randomaddr = "bt_randomaddr";  
          
        public const string Param_bt435_port = "bt435_port";  
          
        public const string Param_buzzer_control = "buzzer_control";  
          
        public const string Param_buzzer_type = "buzzer_type";  
          
        public const string Param_code_page = "code_page";  
          
        public const string Param_custom_close = "custom_close";  
          
        public const string Param_custom_function = "custom_function";  
          
        public const string Param_cut_version = "cut_version";  
          
        public const string Param_cutter_feed = "cutter_feed";  
          
        public const string Param_display_language = "display_language";  
          
        public const string Param_epson_opos = "epson_opos";  
          
        public const string Param_ex_buzzer_error = "ex_buzzer_error";  
          
        /// <summary>
        /// This string contains a space, so the read payload is "CMD fetch sns", with two words
        /// after CMD. The frame sends it byte for byte.
        /// </summary>
        public const string Param_fetch_sns = "fetch sns";  
          
        public const string Param_font_set = "font_set";  
          
        public const string Param_full_cut_step = "full_cut_step";  
          
        public const string Param_glint_delay_times = "glint_delay_times";  
          
        public const string Param_hw_str = "hw_str";  
          
        public const string Param_khmer_mode = "khmer_mode";  
          
        public const string Param_lao_mode = "lao_mode";  
          
        public const string Param_led_control = "led_control";  
          
        public const string Param_line_dot = "line_dot";  
          
        public const string Param_manu_id = "manu_id";  
          
        public const string Param_manufacture_date = "manufacture_date";  
          
        public const string Param_menu_logo = "menu_logo";  
          
        public const string Param_near_end_state = "near_end_state";  
          
        public const string Param_offset = "offset";  
          
        public const string Param_operating_display = "operating_display";  
          
        public const string Param_paper_len = "paper_len";  
          
        public const string Param_paper_sns_valid_level = "paper_sns_valid_level";  
          
        public const string Param_paper_type = "paper_type";  
          
        public const string Param_pic_start_pos = "pic_start_pos";  
          
        public const string Param_print_flash_3s = "print_flash_3s";  
          
        public const string Param_qr_version = "qr_version";  
          
        public const string Param_queue_print = "queue_print";  
          
        public const string Param_rfid_power_level = "rfid_power_level";  
          
        public const string Param_rfid_reprint_id = "rfid_reprint_id";  
          
        public const string Param_rfid_rssi_level = "rfid_rssi_level";  
          
        public const string Param_rfid_task_id = "rfid_task_id";  
          
        public const string Param_rfid_wr = "rfid_wr";  
          
        public const string Param_serial_no = "serial_no";  
          
        public const string Param_shift = "shift";  
          
        public const string Param_sns1_to_bm = "sns1_to_bm";  
          
        public const string Param_stickers_times = "stickers_times";  
          
        public const string Param_unicode_in = "unicode_in";  
          
        public const string Param_utility = "utility";  
          
        public const string Param_viet_mode = "viet_mode";  
          
        public const string Param_voltage_waring = "voltage_waring";  
          
        public const string Param_wifi_port = "wifi_port";  
  
        /// <summary>  
        /// 获取参数值的指令  
        /// </summary>  
        public static byte[] GetCommand_GetVal(string strParamKey)  
        {  
            // The payload is always UTF-8 here, whereas GetCommand_SetVal takes its encoding from
            // the caller.
            byte[] oComBytes = System.Text.Encoding.UTF8.GetBytes(string.Format("CMD {0}", strParamKey));  
            // For Param_temp, "CMD temp" is 8 bytes and the tag is 7, so the frame is 2 + 2 + 7 +
            // 8 + 2 = 21 bytes.
            int nWholeLength = command_head.Length + command_other_head.Length + command_tail_1_getval.Length + oComBytes.Length + command_tail_2.Length;  
            int nCurrent = 0;  
            byte[] byRet = new byte[nWholeLength];  
            System.Array.Copy(command_head, 0, byRet, nCurrent, command_head.Length);  
            nCurrent += command_head.Length;  
            System.Array.Copy(command_other_head, 0, byRet, nCurrent, command_other_head.Length);  
            nCurrent += command_other_head.Length;  
            System.Array.Copy(command_tail_1_getval, 0, byRet, nCurrent, command_tail_1_getval.Length);  
            nCurrent += command_tail_1_getval.Length;  
            System.Array.Copy(oComBytes, 0, byRet, nCurrent, oComBytes.Length);  
            nCurrent += oComBytes.Length;  
            // CR LF is the last thing in a read frame. No binary fields follow it, unlike the
            // numeric-key frames.
            System.Array.Copy(command_tail_2, 0, byRet, nCurrent, command_tail_2.Length);  
            nCurrent += command_tail_2.Length;  
            return byRet;  
        }  
  
        /// <summary>
        /// Builds a text write frame: "CMD ", the name, one space and the value, all encoded with
        /// the supplied encoding, then CR LF. A null encoding throws at GetBytes.
        /// </summary>
        public static byte[] GetCommand_SetVal(Encoding encoding, string strParamKey, string strParamValue)  
        {  
            // The whole text, including "CMD ", goes through the caller's encoding, so with
            // Encoding.Unicode every character becomes two bytes while the head, AX, tag and CR LF
            // stay as fixed single bytes. A null value formats as empty and leaves a trailing
            // space after the name.
            byte[] oComBytes = encoding.GetBytes(string.Format("CMD {0} {1}", strParamKey, strParamValue));  
            // For Param_bt_port with value "1" in UTF-8, "CMD bt_port 1" is 13 bytes, so the frame
            // is 2 + 2 + 7 + 13 + 2 = 26 bytes.
            int nWholeLength = command_head.Length + command_other_head.Length + command_tail_1_setval.Length + oComBytes.Length + command_tail_2.Length;  
            int nCurrent = 0;  
            byte[] byRet = new byte[nWholeLength];  
            System.Array.Copy(command_head, 0, byRet, nCurrent, command_head.Length);  
            nCurrent += command_head.Length;  
            System.Array.Copy(command_other_head, 0, byRet, nCurrent, command_other_head.Length);  
            nCurrent += command_other_head.Length;  
            System.Array.Copy(command_tail_1_setval, 0, byRet, nCurrent, command_tail_1_setval.Length);  
            nCurrent += command_tail_1_setval.Length;  
            System.Array.Copy(oComBytes, 0, byRet, nCurrent, oComBytes.Length);  
            nCurrent += oComBytes.Length;  
            System.Array.Copy(command_tail_2, 0, byRet, nCurrent, command_tail_2.Length);  
            nCurrent += command_tail_2.Length;  
            return byRet;  
        }  
  
        /// <summary>
        /// Every builder shares these arrays. Each call copies them into a new array and never
        /// writes to them, but a change to any element would alter every later frame of that kind.
        /// Static initializers run before first access, so declaring them at the end of the class
        /// is harmless.
        /// </summary>
        private static byte[] command_head = new byte[] { 0x1B, 0x1C };  
        /// <summary>
        /// The two bytes that follow the escape head in every frame, whatever its kind.
        /// </summary>
        private static byte[] command_other_head = System.Text.Encoding.UTF8.GetBytes("AX");  
        /// <summary>
        /// In text frames CR LF is the terminator. In the key frames it sits between the tag and
        /// the binary level, key and length fields.
        /// </summary>
        private static byte[] command_tail_2 = new byte[] { 0x0d, 0x0a };  
        /// <summary>
        /// The 4-byte tag for GetCommand_Do frames, both with and without a trailing parameter.
        /// </summary>
        private static byte[] command_tail_1 = System.Text.Encoding.UTF8.GetBytes("BJOH");  
        /// <summary>
        /// The 4-byte tags for GetCommand_GetKey and GetCommand_SetKey, respectively. Their equal
        /// length keeps the fixed part of both key frames at 14 bytes.
        /// </summary>
        private static byte[] command_tail_1_get = System.Text.Encoding.UTF8.GetBytes("FBGH");  
        private static byte[] command_tail_1_set = System.Text.Encoding.UTF8.GetBytes("GFBG");  
        /// <summary>
        /// The 7-byte tags for GetCommand_GetVal and GetCommand_SetVal, respectively. Their equal
        /// length is why both text frames carry the same 13 fixed bytes around the payload.
        /// </summary>
        private static byte[] command_tail_1_getval = System.Text.Encoding.UTF8.GetBytes("OBGFJGO");  
        private static byte[] command_tail_1_setval = System.Text.Encoding.UTF8.GetBytes("OGJGFFG");  
        #endregion  
    }  
  
}  
