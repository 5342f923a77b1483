-- Schema of the platform: one table per entity of Model.FDbcontext (table = class name, a column per property),
-- and the stored functions the services call. Loaded by db/start-mariadb.sh; every statement keeps existing data.

CREATE TABLE IF NOT EXISTS Fw_flow (
  ID bigint NOT NULL AUTO_INCREMENT PRIMARY KEY,
  NAME varchar(255),
  CODE varchar(255),
  REPORTID int,
  SORT int,
  NOTE varchar(1000),
  ADDTIME datetime,
  EDITTIME datetime,
  USERID int,
  GUID varchar(255)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS Fw_flowcurrent (
  ID bigint NOT NULL AUTO_INCREMENT PRIMARY KEY,
  FLOWID int,
  FLOWNODEID int,
  BIZID int,
  BIZGUID varchar(255),
  BIZSTATUS int,
  NEXTSN int,
  LATESTNODEMSG varchar(1000),
  ADDUSERID int,
  ADDTIME datetime,
  EDITUSERID int,
  EDITTIME datetime,
  GUID varchar(255)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS Fw_flowhistory (
  ID bigint NOT NULL AUTO_INCREMENT PRIMARY KEY,
  FLOWID int,
  FLOWNODEID int,
  BIZID int,
  BIZGUID varchar(255),
  BIZSTATUS int,
  OPINION varchar(1000),
  AFFIXGUID varchar(255),
  ADDUSERID int,
  ADDTIME datetime,
  GUID varchar(255)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS Fw_flownode (
  ID bigint NOT NULL AUTO_INCREMENT PRIMARY KEY,
  FLOWID int,
  NAME varchar(255),
  SN int,
  ROLEIDS varchar(1000),
  OK_TEXT varchar(255),
  RE_TEXT varchar(255),
  NOTE varchar(1000),
  USERID int,
  ADDTIME datetime,
  EDITTIME datetime,
  GUID varchar(255)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS Org_depart (
  ID bigint NOT NULL AUTO_INCREMENT PRIMARY KEY,
  PID int,
  PGUID varchar(255),
  NAME varchar(255),
  CODE varchar(255),
  FULLNAME varchar(255),
  SORT int,
  NOTE varchar(1000),
  STATUS int,
  VER int,
  USERID int,
  ADDTIME datetime,
  EDITTIME datetime,
  GUID varchar(255)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS Org_resource (
  ID bigint NOT NULL AUTO_INCREMENT PRIMARY KEY,
  PID int,
  NAME varchar(255),
  CODE varchar(255),
  RESOURCETYPE int,
  ACTIONTYPE int,
  REPORTID int,
  TEMPLATENAME varchar(255),
  FUNNAME varchar(255),
  ICON varchar(255),
  SORT int,
  NOTE varchar(1000),
  USERID int,
  ADDTIME datetime,
  EDITTIME datetime,
  GUID varchar(255)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS Org_role (
  ID bigint NOT NULL AUTO_INCREMENT PRIMARY KEY,
  NAME varchar(255),
  NOTE varchar(1000),
  DATASCOPETYPE int,
  USERID int,
  ADDTIME datetime,
  EDITTIME datetime,
  GUID varchar(255)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS Org_role_resource (
  ID bigint NOT NULL AUTO_INCREMENT PRIMARY KEY,
  ROLEID int,
  RESOURCEID int,
  USERID int,
  ADDTIME datetime
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS Org_user (
  ID bigint NOT NULL AUTO_INCREMENT PRIMARY KEY,
  LOGINNAME varchar(255),
  CNNAME varchar(255),
  PASSWORD varchar(255),
  EMAIL varchar(255),
  PHONE varchar(255),
  DEPARTID int,
  DEPARTGUID varchar(255),
  ISADMIN int,
  ROLEIDS varchar(1000),
  SORT int,
  NOTE varchar(1000),
  STATUS int,
  VER int,
  TOKEN varchar(255),
  LASTLOGINTIME datetime,
  BEFORELOGINTIME datetime,
  USERID int,
  ADDTIME datetime,
  EDITTIME datetime,
  GUID varchar(255)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS Ot_Affix (
  ID bigint NOT NULL AUTO_INCREMENT PRIMARY KEY,
  GUID varchar(255),
  AFFIXGUID varchar(255),
  CURNAME varchar(255),
  ORINAME varchar(255),
  THUNAME varchar(255),
  USERID int,
  ADDTIME datetime,
  EDITTIME datetime
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS Person (
  ID bigint NOT NULL AUTO_INCREMENT PRIMARY KEY
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS Rpt_report (
  ID bigint NOT NULL AUTO_INCREMENT PRIMARY KEY,
  NAME varchar(255),
  CODE varchar(255),
  TYPE int,
  TABLEID int,
  DSFIELDIDS varchar(1000),
  GROUPWHEREFIELDID int,
  FGROUPWHEREFIELDID int,
  SORT int,
  NOTE varchar(1000),
  USERID int,
  ADDTIME datetime,
  EDITTIME datetime,
  GUID varchar(255)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS Rpt_reportelement (
  ID bigint NOT NULL AUTO_INCREMENT PRIMARY KEY,
  STRUCTUREID int,
  ELEMENTNAME varchar(255),
  ELEMENTVALUE text,
  USERID int,
  ADDTIME datetime,
  EDITTIME datetime
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS Rpt_reportstructure (
  ID bigint NOT NULL AUTO_INCREMENT PRIMARY KEY,
  REPORTID int,
  PID int,
  TYPE int,
  USERID int,
  ADDTIME datetime,
  EDITTIME datetime
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS Suggestion (
  ID bigint NOT NULL AUTO_INCREMENT PRIMARY KEY
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS Sz_accesslog (
  ID bigint NOT NULL AUTO_INCREMENT PRIMARY KEY,
  MODULE int,
  URL varchar(1000),
  IP varchar(255),
  USERID int,
  ADDTIME datetime
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS Sz_dic (
  ID bigint NOT NULL AUTO_INCREMENT PRIMARY KEY,
  TYPEID int,
  PID int,
  NAME varchar(255),
  CODE varchar(255),
  SORT int,
  NOTE varchar(1000),
  USERID int,
  ADDTIME datetime,
  EDITTIME datetime,
  GUID varchar(255)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS Sz_dictype (
  ID bigint NOT NULL AUTO_INCREMENT PRIMARY KEY,
  NAME varchar(255),
  CODE varchar(255),
  SORT int,
  NOTE varchar(1000),
  USERID int,
  ADDTIME datetime,
  EDITTIME datetime,
  GUID varchar(255)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS Sz_syncapp (
  ID bigint NOT NULL AUTO_INCREMENT PRIMARY KEY,
  THIRDNAME varchar(255),
  APPNAME varchar(255),
  APPID varchar(255),
  APPSECRET varchar(255),
  STATUS int,
  USERID int,
  ADDTIME datetime,
  EDITTIME datetime
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS Tbl_field (
  ID bigint NOT NULL AUTO_INCREMENT PRIMARY KEY,
  TABLEID int,
  NAME varchar(255),
  CODE varchar(255),
  TYPE int,
  LENGTH int,
  DECIMALS int,
  REQUIRED int,
  DICTYPEID int,
  FTABLEID int,
  ORGKEY int,
  ISDATANAME int,
  ISDATACODE int,
  SORT int,
  USERID int,
  ADDTIME datetime,
  EDITTIME datetime,
  GUID varchar(255)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS Tbl_table (
  ID bigint NOT NULL AUTO_INCREMENT PRIMARY KEY,
  PID int,
  NAME varchar(255),
  CODE varchar(255),
  SORT int,
  NOTE varchar(1000),
  USERID int,
  ADDTIME datetime,
  EDITTIME datetime,
  GUID varchar(255)
) DEFAULT CHARSET=utf8mb4;
DELIMITER //

-- 1 when one of the comma-separated role ids p_roleids is among the comma-separated role ids p_noderoles.
CREATE OR REPLACE FUNCTION ROLE_MATCH(p_roleids VARCHAR(1000), p_noderoles TEXT) RETURNS INT
DETERMINISTIC
BEGIN
  DECLARE rest VARCHAR(1000) DEFAULT IFNULL(p_roleids, '');
  DECLARE roleid VARCHAR(50);
  WHILE rest <> '' DO
    SET roleid = TRIM(SUBSTRING_INDEX(rest, ',', 1));
    SET rest = IF(LOCATE(',', rest) > 0, SUBSTRING(rest, LOCATE(',', rest) + 1), '');
    IF roleid <> '' AND FIND_IN_SET(roleid, REPLACE(IFNULL(p_noderoles, ''), ' ', '')) > 0 THEN
      RETURN 1;
    END IF;
  END WHILE;
  RETURN 0;
END//

-- The ids of a department and of all departments below it, comma separated.
CREATE OR REPLACE FUNCTION FETCH_CHILD_DEPIDS(p_departid INT) RETURNS TEXT
READS SQL DATA
BEGIN
  DECLARE ids TEXT DEFAULT CAST(p_departid AS CHAR);
  DECLARE children TEXT DEFAULT CAST(p_departid AS CHAR);
  WHILE children IS NOT NULL DO
    SELECT GROUP_CONCAT(ID) INTO children FROM Org_depart
      WHERE PID > 0 AND FIND_IN_SET(PID, children) > 0 AND FIND_IN_SET(ID, ids) = 0;
    IF children IS NOT NULL THEN
      SET ids = CONCAT(ids, ',', children);
    END IF;
  END WHILE;
  RETURN ids;
END//

-- 1 when a record of a flow waits for the audit of one of the roles: it is submitted (2) or
-- under way (3), and the node that acts next holds one of the roles.
CREATE OR REPLACE FUNCTION IS_WAIT_FOR_AUDIT(p_roleids VARCHAR(1000), p_flowid INT, p_currflownodesn INT, p_nextsn INT, p_bizstatus INT) RETURNS INT
READS SQL DATA
BEGIN
  DECLARE noderoles VARCHAR(1000);
  IF IFNULL(p_bizstatus, 1) NOT IN (2, 3) THEN
    RETURN 0;
  END IF;
  SELECT ROLEIDS INTO noderoles FROM Fw_flownode
    WHERE FLOWID = p_flowid AND SN = GREATEST(IFNULL(p_currflownodesn, 0) + 1, IFNULL(p_nextsn, 0)) LIMIT 1;
  RETURN ROLE_MATCH(p_roleids, noderoles);
END//

-- How a user may see a record of a flow: 2 it waits for the user's audit, 1 the user added it,
-- 3 a node of the flow holds one of the user's roles and the record is submitted; -1 not at all.
CREATE OR REPLACE FUNCTION IS_VIEWABLE(p_userid INT, p_roleids VARCHAR(1000), p_adduserid INT, p_flowid INT, p_nextsn INT, p_bizstatus INT) RETURNS INT
READS SQL DATA
BEGIN
  DECLARE flowroles TEXT;
  IF IS_WAIT_FOR_AUDIT(p_roleids, p_flowid, p_nextsn - 1, p_nextsn, p_bizstatus) = 1 THEN
    RETURN 2;
  END IF;
  IF p_adduserid = p_userid THEN
    RETURN 1;
  END IF;
  SELECT GROUP_CONCAT(ROLEIDS) INTO flowroles FROM Fw_flownode WHERE FLOWID = p_flowid;
  IF IFNULL(p_bizstatus, 1) > 1 AND ROLE_MATCH(p_roleids, flowroles) = 1 THEN
    RETURN 3;
  END IF;
  RETURN -1;
END//

-- What a user may do with a record of a flow: 3 audit it, 1 edit and submit it (the user's own,
-- not submitted or returned), 2 cancel the submission (the user's own, submitted); 0 nothing.
CREATE OR REPLACE FUNCTION FETCH_OPCODE(p_userid INT, p_roleids VARCHAR(1000), p_adduserid INT, p_bizstatus INT, p_flowid INT, p_currflownodesn INT, p_nextsn INT) RETURNS INT
READS SQL DATA
BEGIN
  IF IS_WAIT_FOR_AUDIT(p_roleids, p_flowid, p_currflownodesn, p_nextsn, p_bizstatus) = 1 THEN
    RETURN 3;
  END IF;
  IF p_adduserid = p_userid AND IFNULL(p_bizstatus, 1) IN (0, 1) THEN
    RETURN 1;
  END IF;
  IF p_adduserid = p_userid AND p_bizstatus = 2 THEN
    RETURN 2;
  END IF;
  RETURN 0;
END//

DELIMITER ;
