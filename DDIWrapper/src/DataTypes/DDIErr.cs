using System.Collections.Generic;

namespace DDIWrapper.DataTypes
{
    /// <summary>
    /// Values are the numeric codes the driver returns, so an integer from the driver can be cast
    /// straight to this type. Change a value and that code maps to a different name. Codes with no
    /// member here (0x7008E, 0x700A8) still cast, but ToString then prints the number.
    /// default(DDIErr) is ERR_OK, since ERR_OK is 0.
    /// </summary>
    public enum DDIErr
    {
        //
        // General Errors
        //
        ERR_OK = 0,     ///< No Error Detected

        /// <summary>
        /// General errors start at 0x70080. The management-module codes at 0x70040 sit below this
        /// block.
        /// </summary>
        ERR_INVLD_BOARD_NUM = (int)0x70080,    ///< Invalid board number

        ERR_INVLD_IO_ADDR    = (int)0x70081,  ///< Invalid I/O address

        ERR_INVLD_MPM_ADDR   = (int)0x70082,  ///< Invlid MPM address

        ERR_INVLD_INTR_NUM   =	(int)0x70083,  ///< Invalid IRQ number

        ERR_INVLD_CARD_CODE = (int)0x70084,   ///< Invalid card code

        ERR_INVLD_NODE_HD	=	(int)0x70085, ///< Invalid node handle Invlaid handle

        ERR_INVLD_NODE_STATE	=	(int)0x70086, ///< Invalid node state

        ERR_NODE_NOT_READY	=	(int)0x70087, ///< Node not ready

        ERR_WRONG_DEV_TYPE	=	(int)0x70088, ///< Wrong device type specified

        ERR_DEV_NOT_READY	=	(int)0x70089, ///< Device not ready

        ERR_INVLD_PERM =	(int)0x7008A,     ///< Invalid Permission

        ERR_TSR_NOT_LOADED	=	(int)0x7008B, ///< TSR not loaded

        ERR_INVLD_CMD =	(int)0x7008C,         ///< Invalid command

        ERR_INVLD_PARAM =	(int)0x7008D,     ///< Invalid parameter specified

        ERR_NODE_NOT_PRES	=	(int)0x70090, ///< Node is not preseqt

        ERR_INVLD_DEV_NAME	=	(int)0x70091, ///< Invalid device name

        ERR_NO_MORE_HNDL	=	(int)0x70092, ///< No more handle is available

        ERR_NO_MORE_SUBNODE	=	(int)0x70093,

        ERR_SUBNODE_IN_USE	=	(int)0x70094,

        ERR_PARA_OUT_OF_RANGE	=	(int)0x70095,

        ERR_AREA_EXCDED	=	(int)0x70096,

        ERR_INVLD_DATA_CONS	=	(int)0x70097,

        ERR_DTA_NOT_PRESENT	=	(int)0x70098,

        ERR_MPM_NOT_AVALBL	=	(int)0x70099,

        ERR_MSG_TOO_LONG	=	(int)0x7009A, ///< Message too long

        ERR_NO_MSG	=	(int)0x7009B, ///< No message to read

        ERR_NO_MORE_MAILBOX	=	(int)0x7009C, ///< No more mailbox is available

        ERR_SVR_IN_USE =	(int)0x7009D,         ///< Server in use

        ERR_SVR_TIMEOUT	=	(int)0x7009E,         ///< Server timeout

        ERR_AVR_TIMEOUT	=	(int)0x7009F,         ///< Connection timeout

        ERR_COP_USES_MA	=	(int)0x700A0,         ///<copro controls MA, call fails

        ERR_PC_USES_MA	=	(int)0x700A1,  ///< PC controls MA, call fails

        ERR_SYSFAIL	=	(int)0x700A2, ///< System error

        ERR_MSG_EVENT_IN_USE	=	(int)0x700A3, ///< Message event in use

        ERR_MSG_EVENT_ADDRESS	=	(int)0x700A4, ///< Invalid event address

        ERR_MSG_EVENT_LENGTH	=	(int)0x700A5, ///< Invalid event length

        ERR_MSG_EVENT_AREA	=	(int)0x700A6, ///< Invalid event area

        ERR_MSG_EVENT_MAX_ITEM	=	(int)0x700A7, ///< Maximum event items reached

        ERR_PLUG_PLAY	=	(int)0x700A9, ///< No PCI/PMC slot detected

        ERR_WRITE_PROTECT	=	(int)0x700AA, ///< Some areas are write protected

        ERR_SVR_RESULT	=	(int)0x700AB, ///< Non-zero server result

        ERR_NODE_IN_USE	=	(int)0x700B0, ///< Node in use

        ERR_QUEUE_OVERRUN	=	(int)0x700B1, ///< Queue overrun

        ERR_SH_MEM_NOT_CREATED	=	(int)0x700B2, ///< Shared memory is not created

        ERR_INVLD_PID	=	(int)0x700C0, ///< Invalid Process ID

        ERR_BLK_MODE_IS_ENBLD	=	(int)0x700C1, ///< Blocking mode was already enabled

        ERR_THREAD_IS_WAITING	=	(int)0x700C2, ///< Thread is waiting for notification

        ERR_INVLD_NODE	=	(int)0x700C8, ///< Invalid node specified

        ERR_INVLD_MEMORY	=	(int)0x700C9, ///< The memory referred is invalid

        ERR_INVLD_NOTIFY_MODE	=	(int)0x700CA, ///< Invalid notification mode specified

        ERR_BLOCK_TIMEOUT	=	(int)0x700CB, ///< A timeout occurred during a blocking call

        ERR_INVLD_NOTIFY_STATE	=	(int)0x700CC, ///< Invalid notified state detected

        ERR_INVLD_HWND	=	(int)0x700D1, ///< Invalid window handle specified

        ERR_BOARD_NOT_PRES	=	(int)0x700D2, ///< Invalid or board does not exist

        ERR_INVLD_INIT_PARAM	=	(int)0x700D3, ///< Specified a invalid init parameters

        ERR_WRONG_BOARD_REV	=	(int)0x700E0, ///< Revision of the board is not correct

        ERR_DRV_INVLD_FUNC	=	(int)0x700E1, ///< Driver failed to satisfy the function request

        ERR_SEC_PERM_DENIED	=	(int)0x700E3, ///< Security permission denied

        ERR_TIMEOUT	=	(int)0x700E4, ///< Timeout occurred

        ERR_DDI_INIT	=	(int)0x700E5, ///< DDI have not been initialized, call DDI_INIT()

        ERR_DATA_TIMEOUT	=	(int)0x700E8, ///< Read/Write timeouts during PDMPM transfer

        ERR_DATA_DC_RESULT	=	(int)0x700E9, ///< DC has error

        ERR_DATA_SY_RESULT	=	(int)0x700EA, ///< SYNC has error

        ERR_DTI_IN_USE	=	(int)0x700EB, ///< Data transfer is already in use

        ERR_DTI_NOT_RDY	=	(int)0x700EC, ///< Data transfer is not ready

        ERR_DATA_BUSSTOP	=	(int)0x700ED, ///< Data transfer timeouts

        ERR_SEND_TO_PIC	=	(int)0x700F0, ///< Can't send message to code on PIC

        /// <summary>
        /// 0x70100 is also the value of ERR_STATE_CONFLICT and ERR_ETH_MNGMNT_IN_USE. Members with
        /// equal values compare equal, may print under either name, and cannot be separate case
        /// labels in one switch.
        /// </summary>
        ERR_ACCESS_TO_DEVICE_FAILED =	(int)0x70100, ///< Cannot access to device driver

        ERR_NUMBER_OF_DRIVERS_EXCEEDED =	(int)0x70110, ///< Number of rear nodes of mother board exceeded

        ERR_LOAD_DLL_FAILED	=	(int)0x70111, ///< Call fail to load a DLL

        //
        // Security MGMT Software Error
        //
        //
        ERR_SEC_NO_SECURITY	=	(int)0x70131, ///< No security to operate

        ERR_SEC_INVLD_PASSWORD =	(int)0x70132, ///< Incorrect password

        ERR_SEC_INVLD_IP_ADDR =	(int)0x70133, ///< Incorrect IP address

        ERR_SEC_INVLD_PASSWORD_AND_IP_ADDR =	(int)0x70134, ///< Invalid password and IP

        ERR_SEC_INVLD_OPTION	=	(int)0x70135, ///< Invalid security option

        ERR_SEC_INVLD_PARAM =	(int)0x70136, ///< Invalid operation

        ERR_SEC_NUMBER_OF_IP_ADDR	=	(int)0x70137, ///< Invalid number of IP address

        ERR_SEC_SAVE_SETTINGS	=	(int)0x70138, ///< Error happens when save sesttings

        //
        // OS Dependent Errors
        //
        //
        // For Windows NT
        //
        ERR_WINDOWS_NT_ERROR	=	(int)0x70800,

        //
        // For pSOS
        //
        ERR_PSOS_ERROR = (int)0x70800,

        //
        // TCP/IP Errors
        //
        ERR_ETH_SOCKET_ERROR	=	(int)0x71000,

        ERR_ETH_RCV_TIMEOUT	=	(int)0x71001,

        ERR_ETH_MALLOC	=	(int)0x71002,

        ERR_ETH_DG_SIZE	=	(int)0x71003,

        ERR_ETH_INIT =	(int)0x71004,
        //
        // IBS-ETH Driver Errors
        //
        ERR_IBSETH_OPEN	=	(int)0x71010, ///< Open driver failed

        ERR_IBSETH_STAT	=	(int)0x71011, ///< STAT driver failed

        ERR_IBSETH_MALLOC	=	(int)0x71012, ///< Malloc memory failed

        ERR_IBSETH_READ	=	(int)0x71013, ///< Read file failed

        ERR_IBSETH_NAME	=	(int)0x71014, ///< Can't access the driver, access name is invalid

        ERR_IBSETH_SIZE	=	(int)0x71015, ///> < Read/write size failed

        ERR_IBSETH_INTERNET	=	(int)0x71016,

        //
        // IBS-ETH Registry Errors
        //
        ERR_IBSETH_REG_ACCESS	=	(int)0x71020,

        ERR_IBSETH_REG_VALUE	=	(int)0x71021,

        ERR_IBSETH_REG_INUSE	=	(int)0x71022,

        //
        // State Conflict
        //
        ERR_STATE_CONFLICT = 0x70100,	///< State conflict

        /// <summary>
        /// This member and the next four have no explicit value, so each is one more than the
        /// member above. That makes ERR_INVLD_CONN_TYPE 0x70101 and ERR_ACTIVATE_DATA_CHK 0x70105.
        /// Inserting or removing a member in this run shifts the values after it.
        /// </summary>
        ERR_INVLD_CONN_TYPE,

        ERR_ACTIVATE_PD_CHK,

        ERR_DATA_SIZE,

        ERR_OUTOFMEMORY,

        ERR_ACTIVATE_DATA_CHK,

        /// <summary>
        /// Set explicitly, so it stays 0x70107 whatever happens to the implicit run above. One
        /// added member there would take 0x70106; a second would collide with this one.
        /// </summary>
        ERR_NO_MORE_AREAS = 0x70107,

        //
        // For Network Security Management Use
        //
        //
        ERR_ETH_MNGMNT_IN_USE = 0x70100, ///< Management connection established and in use already

        /// <summary>
        /// 0x70101 to 0x70106 are also held by the implicit state-conflict members:
        /// ERR_ETH_PERM_DENIED equals ERR_INVLD_CONN_TYPE, and ERR_ETH_INVLD_PARAM is 0x70106. A
        /// returned code in this range cannot tell the two groups apart.
        /// </summary>
        ERR_ETH_PERM_DENIED	=	(int)0x70101,

        ERR_ETH_INVLD_MNGMNT_ID =	(int)0x70102,

        ERR_ETH_SERV_ERR	=	(int)0x70103,

        ERR_ETH_INVLD_PASSWD	=	(int)0x70104,

        ERR_ETH_HW_RST_DISBLD	=	(int)0x70105,

        ERR_ETH_INVLD_PARAM	=	(int)0x70106,
        //
        // Error codes for TCP/IP management module
        //
        ERR_MNGMNT_INVLD_HNDL	=	(int)0x70040,

        ERR_MNGMNT_NOT_CONNECTED	=	(int)0x70041,

        ERR_MNGMNT_SERV_REQ	=	(int)0x70042,

        ERR_MNGMNT_SERV_CNF	=	(int)0x70043,

        ERR_MNGMNT_PASSWD_LENGTH	=	(int)0x70044,

        ERR_MNGMNT_UNKNOWN_SERVER	=	(int)0x70045,
        //
        // Common MGMT API
        //
        ERR_OPT_INVLD_CMD	=	(int)0x70200, ///< Invalid command

        ERR_OPT_INVLD_PARAM	=	(int)0x70201, ///< Invalid option param

        ERR_OPT_INVLD_SOCKET = (int)0x70202, ///< Invalid socket

        ERR_OPT_SIZE =	(int)0x70203, ///< Size error

        //
        // Reserved for Customized Wrapper, will not be used in DDI driver
        //
        ERR_WRAP_OVERFLOW	=	(int)0xCC0001,

        /// <summary>
        /// Wrapper codes sit in the 0xCC0000 range, away from the driver's 0x70000 range. Per the
        /// section heading, the driver never returns them.
        /// </summary>
        ERR_WRAP_UNDERFLOW	=	(int)0xCC0002,

        ERR_WRAP_ALREADY_OPEN	=	(int)0xCC0003,

        ERR_WRAP_CLOSED	=	(int)0xCC0004
    }
}
