-- The tables of 002_FlyLog's user logs, with the columns User_LogDAL and User_Log_DataDAL read and write.
create table User_Log (
    Id int identity(1,1) not null primary key,
    IsrtUserName nvarchar(50) null,
    IsrtUserRole nvarchar(50) null,
    IsrtUserDept nvarchar(50) null,
    IsrtUserArea nvarchar(50) null,
    FlowCheckUser nvarchar(50) null,
    FlowNodeId nvarchar(50) null,
    FlowStatus nvarchar(50) null,
    ObjectId nvarchar(50) null,
    AppId nvarchar(50) null,
    Code nvarchar(50) null,
    FunctionId nvarchar(50) null,
    Content nvarchar(50) null,
    Notice nvarchar(500) null,
    IsrtDate datetime null,
    IsrtUser nvarchar(50) null
);
create table User_Log_Data (
    Id int identity(1,1) not null primary key,
    LogId int not null,
    CurrentData ntext null,
    OriginalData ntext null
);
