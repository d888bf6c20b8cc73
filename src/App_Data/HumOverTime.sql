-- 加班資料表 (SQL Server 與 SQLite 皆可執行)
CREATE TABLE HumOverTime
(
    Flag nvarchar(1),
    BillNO nvarchar(20),
    RowNo int,
    PersonID nvarchar(20),
    OvertimeDate int,
    BeginTime nvarchar(5),
    EndTime nvarchar(5),
    FieldCCount float,
    HolidayCount float
);
