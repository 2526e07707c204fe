-- Tables and the procedure that the travel module reads and writes; db/start.sh loads this file afresh.
-- Dates are yyyyMMdd strings, times of change yyyyMMddHHmmss strings.

-- Org assignment: a travel may start only inside one.
CREATE TABLE PHRPA0003 (
    EmployeeID VARCHAR(20) NOT NULL,
    StartDate CHAR(8) NOT NULL,
    EndDate CHAR(8) NOT NULL,
    OrgUnit VARCHAR(20),
    PRIMARY KEY (EmployeeID, StartDate)
);

-- Travel header.
CREATE TABLE PHRPA0062 (
    EmployeeID VARCHAR(20) NOT NULL,
    HeaderSequence INT NOT NULL,
    StartDate CHAR(8) NOT NULL,
    EndDate CHAR(8) NOT NULL,
    TravelReason VARCHAR(200),
    CreateBy VARCHAR(50),
    CreateDate CHAR(14),
    ChangeBy VARCHAR(50),
    ChangeDate CHAR(14),
    PRIMARY KEY (EmployeeID, HeaderSequence)
);

-- Travel route.
CREATE TABLE PHRPA0063 (
    EmployeeID VARCHAR(20) NOT NULL,
    HeaderSequence INT NOT NULL,
    Sequence INT NOT NULL,
    DepartureDate CHAR(8),
    FromCity VARCHAR(50),
    ToCity VARCHAR(50),
    CreateBy VARCHAR(50),
    CreateDate CHAR(14),
    ChangeBy VARCHAR(50),
    ChangeDate CHAR(14),
    PRIMARY KEY (EmployeeID, HeaderSequence, Sequence)
);

-- Travel accommodation.
CREATE TABLE PHRPA0064 (
    EmployeeID VARCHAR(20) NOT NULL,
    HeaderSequence INT NOT NULL,
    Sequence INT NOT NULL,
    CheckInDate CHAR(8),
    CheckOutDate CHAR(8),
    Hotel VARCHAR(100),
    CreateBy VARCHAR(50),
    CreateDate CHAR(14),
    ChangeBy VARCHAR(50),
    ChangeDate CHAR(14),
    PRIMARY KEY (EmployeeID, HeaderSequence, Sequence)
);

-- Travel cost.
CREATE TABLE PHRPA0065 (
    EmployeeID VARCHAR(20) NOT NULL,
    HeaderSequence INT NOT NULL,
    Sequence INT NOT NULL,
    CostType VARCHAR(20) NOT NULL,
    StartDate CHAR(8),
    EndDate CHAR(8),
    Number INT,
    Currency CHAR(3),
    AmountPlan DECIMAL(18,2),
    AmountSettlement DECIMAL(18,2),
    AmountApproval DECIMAL(18,2),
    CreateBy VARCHAR(50),
    CreateDate CHAR(14),
    ChangeBy VARCHAR(50),
    ChangeDate CHAR(14),
    PRIMARY KEY (EmployeeID, HeaderSequence, Sequence)
);

-- Travel cost types and the payroll wage type that each is posted to.
CREATE TABLE PHRTVCOSTYP (
    CostType VARCHAR(20) NOT NULL PRIMARY KEY,
    Description VARCHAR(100),
    Wagetype VARCHAR(20)
);

-- Wage type definitions.
CREATE TABLE PHRPYCU0300 (
    WageTypeDefinition VARCHAR(20) NOT NULL PRIMARY KEY,
    Valuation VARCHAR(10),
    Overwrite VARCHAR(10)
);

-- Payroll entries.
CREATE TABLE PHRPA0005 (
    EmployeeID VARCHAR(20) NOT NULL,
    WageType VARCHAR(20) NOT NULL,
    StartDate CHAR(8) NOT NULL,
    EndDate CHAR(8),
    Number INT,
    Amount DECIMAL(18,2),
    Currency CHAR(3),
    Flag VARCHAR(10),
    Overwrite VARCHAR(10),
    Notes VARCHAR(200),
    CreateBy VARCHAR(50),
    CreateDate CHAR(14),
    ChangeBy VARCHAR(50),
    ChangeDate CHAR(14),
    PRIMARY KEY (EmployeeID, WageType, StartDate)
);

-- Attendance, one row per day of a travel.
CREATE TABLE PHRPA0019 (
    EmployeeID VARCHAR(20) NOT NULL,
    AttendanceType VARCHAR(20) NOT NULL,
    StartDate CHAR(8) NOT NULL,
    EndDate CHAR(8) NOT NULL,
    Notes VARCHAR(200),
    CreateBy VARCHAR(50),
    CreateDate CHAR(14),
    ChangeBy VARCHAR(50),
    ChangeDate CHAR(14),
    PRIMARY KEY (EmployeeID, AttendanceType, StartDate)
);

-- General parameters.
CREATE TABLE PCMEPGENPARAM (
    Parameter VARCHAR(50) NOT NULL PRIMARY KEY,
    Value1 VARCHAR(100),
    Value2 VARCHAR(100)
);
INSERT INTO PCMEPGENPARAM (Parameter, Value1, Value2) VALUES ('HR_TM_TRAVEL_ATT_TYPE', 'Attendance type of travel days', 'TRV');

-- Messages by language.
CREATE TABLE PCMMESSAGE (
    MessageID VARCHAR(20) NOT NULL,
    LangId VARCHAR(5) NOT NULL,
    MessageType VARCHAR(10) NOT NULL,
    MessageText VARCHAR(500) NOT NULL,
    PRIMARY KEY (MessageID, LangId)
);
INSERT INTO PCMMESSAGE (MessageID, LangId, MessageType, MessageText) VALUES
    ('TR001', 'EN', 'Error', 'The employee has no org assignment at the start date of the travel.');

-- Users and their tokens: a plain stand-in for the sign-in service that issues tokens.
CREATE TABLE PCMUSER (
    Token VARCHAR(100) NOT NULL PRIMARY KEY,
    UserName VARCHAR(50) NOT NULL,
    LangId VARCHAR(5) NOT NULL
);

-- Records each day from StartDate to EndDate as a travel attendance of the employee; a day that is
-- already there is updated.
DELIMITER //
CREATE PROCEDURE PTVSAVETRAVELTOATTENDANCE(IN pEmployeeID VARCHAR(20), IN pStartDate CHAR(8), IN pEndDate CHAR(8), IN pTravelReason VARCHAR(200), IN pUserID VARCHAR(50))
BEGIN
    DECLARE vType VARCHAR(20);
    DECLARE vDay DATE DEFAULT STR_TO_DATE(pStartDate, '%Y%m%d');
    DECLARE vNow CHAR(14) DEFAULT DATE_FORMAT(NOW(), '%Y%m%d%H%i%s');
    SELECT Value2 INTO vType FROM PCMEPGENPARAM WHERE Parameter = 'HR_TM_TRAVEL_ATT_TYPE';
    WHILE vDay <= STR_TO_DATE(pEndDate, '%Y%m%d') DO
        INSERT INTO PHRPA0019 (EmployeeID, AttendanceType, StartDate, EndDate, Notes, CreateBy, CreateDate, ChangeBy, ChangeDate)
        VALUES (pEmployeeID, vType, DATE_FORMAT(vDay, '%Y%m%d'), DATE_FORMAT(vDay, '%Y%m%d'), pTravelReason, pUserID, vNow, pUserID, vNow)
        ON DUPLICATE KEY UPDATE Notes = pTravelReason, ChangeBy = pUserID, ChangeDate = vNow;
        SET vDay = DATE_ADD(vDay, INTERVAL 1 DAY);
    END WHILE;
END //
DELIMITER ;
