-- Stand-in for the HIS database (Oracle), which can't be had here: the objects that src/ calls,
-- as PostgreSQL objects. Procedures take the parameter names that the code passes, lower-case;
-- Oracle's OUT parameters are INOUT.

-- Oracle's one-row table and session function.
CREATE VIEW dual AS SELECT 'X'::varchar AS dummy;
CREATE FUNCTION userenv(parameter varchar) RETURNS integer LANGUAGE sql AS $$ SELECT pg_backend_pid() $$;

-- The interface log: every request and reply of OrderProcess.
CREATE SEQUENCE SQ_BLJK_LOG000_ID0000;
CREATE TABLE BLJK_LOG000 (
    ID0000 numeric PRIMARY KEY,
    TRANNO varchar(20),
    LOG000 varchar(4000),
    CZRQ00 varchar(8),
    CZSJ00 varchar(8)
);
