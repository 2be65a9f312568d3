-- The PMTest schema, as PostgreSQL runs it: the tables that MyContext maps, and the leave records
-- that pm.fn_Vacation_Get returns.
create schema pm;
create table pm."Task" ("Id" int primary key, "ActualBeginDate" varchar(10), "FromUser" int not null,
    "RequesterCorp" int not null);
create table pm."Constant" ("Id" int primary key, "Code" int not null, "String" varchar(100));
create table pm."Vacation" ("Id" int primary key, "Owner" int not null, "VacationKind" int not null,
    "ToDate" varchar(10), createdate varchar(10));
create function pm.fn_Vacation_Get(userid int)
    returns table ("Id" int, "Owner" int, "VacationKind" int, "ToDate" varchar, createdate varchar)
    language sql stable
    as $$ select v."Id", v."Owner", v."VacationKind", v."ToDate", v.createdate from pm."Vacation" v where v."Owner" = userid $$;
