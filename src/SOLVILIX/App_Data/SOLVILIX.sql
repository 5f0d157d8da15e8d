-- SOLVILIX schema and seed for the WFH page (SQLite; dates as 'yyyy-MM-dd' text, times as '09:00 AM' text).
CREATE TABLE Company(Company_Id INTEGER PRIMARY KEY, CompanyName TEXT, WFHClubbedDayLimit INTEGER NOT NULL DEFAULT 0);
CREATE TABLE UserGroup(UserGroup_Id INTEGER PRIMARY KEY, UserGroupName TEXT, IndividualUsers INTEGER NOT NULL DEFAULT 0);
CREATE TABLE UserRights(UserGroup_Id INTEGER, Menu_Id INTEGER, addPrv INTEGER NOT NULL DEFAULT 0);
CREATE TABLE Level(Level_Id INTEGER PRIMARY KEY, levelName TEXT);
CREATE TABLE Employee(Emp_Id INTEGER PRIMARY KEY, Employee_Code TEXT UNIQUE, Employee_FirstName TEXT, Employee_LastName TEXT, EmailId TEXT,
  Company_Id INTEGER, UserGroup_Id INTEGER, Level_Id INTEGER, ReportingTo INTEGER, SanctionAuthority INTEGER, WFH_Eligible INTEGER NOT NULL DEFAULT 0);
CREATE TABLE YearSetting(YearSetting_Id INTEGER PRIMARY KEY, FromDate TEXT, ToDate TEXT);
CREATE TABLE Holiday(Company_Id INTEGER, Holiday_Date TEXT);
CREATE TABLE ApprovalSettings(Company_Id INTEGER, WFHEntry INTEGER NOT NULL DEFAULT 0);
CREATE TABLE Shift(Shift_Id INTEGER PRIMARY KEY, Shift_StartTime TEXT, Shift_EndTime TEXT, Shift_FirstHalf_EndTime TEXT, Shift_SecondHalf_StartTime TEXT);
CREATE TABLE ShiftRoster(Employee_Code TEXT, Roster_Date TEXT, ShiftId INTEGER);
CREATE TABLE LeaveApplication(Employee_Code TEXT, Leave_FromDate TEXT, Leave_ToDate TEXT, Leave_SessionFrom TEXT, Leave_SessionTo TEXT, Status TEXT);
CREATE TABLE Permission(Employee_Code TEXT, Permission_Date TEXT, Permission_StartTime TEXT, Permission_EndTime TEXT, Status TEXT);
CREATE TABLE ManualEntry(Employee_Code TEXT, Entry_DateTime TEXT, Status TEXT); -- Entry_DateTime as 'yyyy-MM-dd HH:mm'
CREATE TABLE ProjectVisit(Employee_Code TEXT, FromDate TEXT, ToDate TEXT, SessionFrom TEXT, SessionTo TEXT, Status TEXT);
CREATE TABLE WFH(WFH_ID INTEGER PRIMARY KEY AUTOINCREMENT, Emp_Id INTEGER, Employee_Code TEXT, FromDate TEXT, ToDate TEXT, Reason TEXT, Remarks TEXT,
  Status TEXT, Company_Id INTEGER, CreatedBy INTEGER, CreatedOn TEXT);
CREATE TABLE WFHDetail(WFH_ID INTEGER, WFH_Date TEXT, Session TEXT, IsClubbed INTEGER NOT NULL DEFAULT 0);
CREATE TABLE EmailScripts(ScriptName TEXT, ScriptText TEXT);

INSERT INTO Company VALUES(1, 'SOLVILIX Demo', 3);
INSERT INTO UserGroup VALUES(1, 'SuperAdmin', 0), (2, 'Admin', 0), (3, 'Employee', 1);
INSERT INTO UserRights VALUES(1, 339, 1), (2, 339, 1), (3, 339, 1);
INSERT INTO Level VALUES(1, 'Manager'), (2, 'Executive');
INSERT INTO Employee VALUES
  (1, 'ADM001', 'Asha', 'Menon', 'asha.menon@solvilix.local', 1, 1, 1, NULL, NULL, 1),
  (2, 'MGR001', 'Ravi', 'Kumar', 'ravi.kumar@solvilix.local', 1, 2, 1, NULL, 1, 1),
  (3, 'SAN001', 'Meera', 'Iyer', 'meera.iyer@solvilix.local', 1, 2, 1, NULL, 1, 1),
  (4, 'EMP001', 'Priya', 'Sharma', 'priya.sharma@solvilix.local', 1, 3, 2, 2, 3, 1),
  (5, 'EMP002', 'Arun', 'Das', 'arun.das@solvilix.local', 1, 3, 2, 2, 3, 0);
INSERT INTO YearSetting VALUES(1, '2026-01-01', '2026-12-31'), (2, '2027-01-01', '2027-12-31');
INSERT INTO Shift VALUES(1, '09:00 AM', '06:00 PM', '01:30 PM', '02:00 PM');
INSERT INTO ApprovalSettings VALUES(1, 0);
INSERT INTO EmailScripts VALUES('WFH Application Form', '<html><body dir="<<ltr_rtl>>"><h3><<lblWFHForm>></h3><table>
<tr><td><<lblEmployeeID>></td><td><<EmployeeID>></td></tr><tr><td><<lblEmployeeName>></td><td><<EmployeeName>></td></tr>
<tr><td><<lblApplicationDate>></td><td><<ApplicationDate>></td></tr><tr><td colspan="2"><<lblWFHDate>></td></tr>
<tr><td><<lblFromDate>></td><td><<FromDate>></td></tr><tr><td><<lblToDate>></td><td><<ToDate>></td></tr>
<tr><td><<lblReason>></td><td><<Reason>></td></tr><tr><td><<lblRemarks>></td><td><<Remarks>></td></tr>
<tr><td><<lblStatus>></td><td><<Status>></td></tr></table>
<font face="Arial" size="2"><a href="<<LinkData>>">Click here for approval </a></font></body></html>');
INSERT INTO EmailScripts VALUES('WFH Annual Limit Exceeded', '<html><body dir="<<ltr_rtl>>"><h3>WFH Annual Clubbing Limit Exceeded</h3><table>
<tr><td><<lblEmployeeID>></td><td><<EmployeeID>></td></tr><tr><td><<lblEmployeeName>></td><td><<EmployeeName>></td></tr>
<tr><td><<lblApplicationDate>></td><td><<ApplicationDate>></td></tr>
<tr><td><<lblFromDate>></td><td><<FromDate>></td></tr><tr><td><<lblToDate>></td><td><<ToDate>></td></tr>
<tr><td><<lblReason>></td><td><<Reason>></td></tr></table>
<p>Clubbed WFH days used this year: <<ClubbedDaysUsed>> of the annual limit of <<AnnualLimit>>.</p>
<font face="Arial" size="2"><a href="<<LinkData>>">Review the request</a></font></body></html>');
