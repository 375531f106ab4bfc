-- Stand-in for SQL Server: the T-SQL functions and operators that PostgreSQL lacks, installed at the first open.
DO $$ BEGIN
  UPDATE pg_cast SET castcontext = 'a' WHERE castsource = 'int4'::regtype AND casttarget = 'bool'::regtype;
EXCEPTION WHEN insufficient_privilege THEN NULL;
END $$;

CREATE OR REPLACE FUNCTION getdate() RETURNS timestamp LANGUAGE sql AS $$ SELECT localtimestamp::timestamp(3) $$;

CREATE OR REPLACE FUNCTION tsql_unit(p text) RETURNS text LANGUAGE sql IMMUTABLE AS $$
  SELECT CASE lower(p) WHEN 'yy' THEN 'year' WHEN 'yyyy' THEN 'year' WHEN 'mm' THEN 'month' WHEN 'm' THEN 'month'
    WHEN 'dd' THEN 'day' WHEN 'd' THEN 'day' WHEN 'hh' THEN 'hour' WHEN 'mi' THEN 'minute' WHEN 'n' THEN 'minute'
    WHEN 'ss' THEN 'second' WHEN 's' THEN 'second' WHEN 'wk' THEN 'week' WHEN 'ww' THEN 'week' WHEN 'qq' THEN 'quarter'
    WHEN 'dw' THEN 'weekday' WHEN 'weekday' THEN 'weekday' WHEN 'dy' THEN 'dayofyear' WHEN 'dayofyear' THEN 'dayofyear'
    ELSE lower(p) END $$;

CREATE OR REPLACE FUNCTION dateadd(p_unit text, p_n numeric, p_date timestamp) RETURNS timestamp LANGUAGE sql IMMUTABLE AS $$
  SELECT CASE tsql_unit(p_unit) WHEN 'quarter' THEN p_date + (p_n * 3) * interval '1 month'
    WHEN 'dayofyear' THEN p_date + p_n * interval '1 day' WHEN 'weekday' THEN p_date + p_n * interval '1 day'
    ELSE p_date + p_n * ('1 ' || tsql_unit(p_unit))::interval END $$;

-- DATEDIFF counts the unit boundaries crossed, as SQL Server does.
CREATE OR REPLACE FUNCTION datediff(p_unit text, p_start timestamp, p_end timestamp) RETURNS integer LANGUAGE sql IMMUTABLE AS $$
  SELECT (CASE tsql_unit(p_unit)
    WHEN 'year' THEN date_part('year', p_end) - date_part('year', p_start)
    WHEN 'quarter' THEN (date_part('year', p_end) - date_part('year', p_start)) * 4 + date_part('quarter', p_end) - date_part('quarter', p_start)
    WHEN 'month' THEN (date_part('year', p_end) - date_part('year', p_start)) * 12 + date_part('month', p_end) - date_part('month', p_start)
    WHEN 'week' THEN (date_trunc('day', p_end)::date - extract(dow FROM p_end)::int - (date_trunc('day', p_start)::date - extract(dow FROM p_start)::int)) / 7
    WHEN 'hour' THEN floor(extract(epoch FROM date_trunc('hour', p_end) - date_trunc('hour', p_start)) / 3600)
    WHEN 'minute' THEN floor(extract(epoch FROM date_trunc('minute', p_end) - date_trunc('minute', p_start)) / 60)
    WHEN 'second' THEN floor(extract(epoch FROM date_trunc('second', p_end) - date_trunc('second', p_start)))
    ELSE p_end::date - p_start::date END)::integer $$;

CREATE OR REPLACE FUNCTION datepart(p_unit text, p_date timestamp) RETURNS integer LANGUAGE sql IMMUTABLE AS $$
  SELECT CASE tsql_unit(p_unit) WHEN 'weekday' THEN extract(dow FROM p_date)::int + 1 WHEN 'dayofyear' THEN extract(doy FROM p_date)::int
    ELSE date_part(tsql_unit(p_unit), p_date)::int END $$;

CREATE OR REPLACE FUNCTION year(p_date timestamp) RETURNS integer LANGUAGE sql IMMUTABLE AS $$ SELECT extract(year FROM p_date)::int $$;
CREATE OR REPLACE FUNCTION month(p_date timestamp) RETURNS integer LANGUAGE sql IMMUTABLE AS $$ SELECT extract(month FROM p_date)::int $$;
CREATE OR REPLACE FUNCTION day(p_date timestamp) RETURNS integer LANGUAGE sql IMMUTABLE AS $$ SELECT extract(day FROM p_date)::int $$;
CREATE OR REPLACE FUNCTION len(p text) RETURNS integer LANGUAGE sql IMMUTABLE AS $$ SELECT length(rtrim(p)) $$;
-- ISNUMERIC: 1 where the text reads as a number (0 for NULL); REPLICATE: the text repeated.
CREATE OR REPLACE FUNCTION isnumeric(p text) RETURNS integer LANGUAGE sql IMMUTABLE AS $$ SELECT CASE WHEN p ~ '^\s*[-+]?(\d+\.?\d*|\.\d+)([eE][-+]?\d+)?\s*$' THEN 1 ELSE 0 END $$;
CREATE OR REPLACE FUNCTION replicate(p text, p_n integer) RETURNS text LANGUAGE sql IMMUTABLE AS $$ SELECT repeat(p, p_n) $$;

-- COL_LENGTH: the column's size in bytes, NULL where table or column is missing.
CREATE OR REPLACE FUNCTION col_length(p_table text, p_column text) RETURNS integer LANGUAGE sql STABLE AS $$
  SELECT COALESCE(character_maximum_length * 2, numeric_precision / 8, 8)::int FROM information_schema.columns
  WHERE table_schema = current_schema() AND table_name = lower(p_table) AND column_name = lower(p_column) $$;

CREATE OR REPLACE FUNCTION sp_rename(p_object text, p_new text, p_kind text) RETURNS void LANGUAGE plpgsql AS $$
BEGIN
  IF upper(p_kind) = 'COLUMN' THEN
    EXECUTE format('ALTER TABLE %I RENAME COLUMN %I TO %I', lower(split_part(p_object, '.', 1)), lower(split_part(p_object, '.', 2)), lower(p_new));
  ELSE
    EXECUTE format('ALTER TABLE %I RENAME TO %I', lower(p_object), lower(p_new));
  END IF;
END $$;

-- string +, and bit columns compared with 0 and 1
CREATE OR REPLACE FUNCTION tsql_concat(a text, b text) RETURNS text LANGUAGE sql IMMUTABLE AS $$ SELECT a || b $$;
CREATE OR REPLACE FUNCTION tsql_booleq(a boolean, b integer) RETURNS boolean LANGUAGE sql IMMUTABLE AS $$ SELECT a = (b <> 0) $$;
CREATE OR REPLACE FUNCTION tsql_boolne(a boolean, b integer) RETURNS boolean LANGUAGE sql IMMUTABLE AS $$ SELECT a <> (b <> 0) $$;
CREATE OR REPLACE FUNCTION tsql_inteqbool(a integer, b boolean) RETURNS boolean LANGUAGE sql IMMUTABLE AS $$ SELECT (a <> 0) = b $$;
DO $$ BEGIN
  IF NOT EXISTS (SELECT 1 FROM pg_operator WHERE oprname = '+' AND oprleft = 'text'::regtype AND oprright = 'text'::regtype) THEN
    CREATE OPERATOR + (LEFTARG = text, RIGHTARG = text, FUNCTION = tsql_concat);
    CREATE OPERATOR = (LEFTARG = boolean, RIGHTARG = integer, FUNCTION = tsql_booleq);
    CREATE OPERATOR <> (LEFTARG = boolean, RIGHTARG = integer, FUNCTION = tsql_boolne);
    CREATE OPERATOR = (LEFTARG = integer, RIGHTARG = boolean, FUNCTION = tsql_inteqbool);
  END IF;
END $$;

CREATE OR REPLACE FUNCTION schema_name() RETURNS text LANGUAGE sql STABLE AS $$ SELECT current_schema()::text $$;

-- sp_refreshview: the view made again from its stored definition.
CREATE OR REPLACE FUNCTION sp_refreshview(p_view text) RETURNS void LANGUAGE plpgsql AS $$
BEGIN
  EXECUTE format('CREATE OR REPLACE VIEW %I AS %s', lower(p_view), pg_get_viewdef(lower(p_view)::regclass));
END $$;

-- OBJECT_ID: the object's id, NULL where there is none (schema prefix and brackets dropped).
CREATE OR REPLACE FUNCTION object_id(p_name text, p_type text DEFAULT NULL) RETURNS oid LANGUAGE sql STABLE AS $$
  SELECT to_regclass(lower(replace(replace(regexp_replace(p_name, '^.*\.', ''), '[', ''), ']', '')))::oid $$;

-- a number given as a date counts days from 1900-01-01, as SQL Server reads it (DATEADD(dd, DATEDIFF(dd, 0, x), 0)).
CREATE OR REPLACE FUNCTION datediff(p_unit text, p_start integer, p_end timestamp) RETURNS integer LANGUAGE sql IMMUTABLE AS $$
  SELECT datediff(p_unit, timestamp '1900-01-01' + p_start * interval '1 day', p_end) $$;
CREATE OR REPLACE FUNCTION datediff(p_unit text, p_start timestamp, p_end integer) RETURNS integer LANGUAGE sql IMMUTABLE AS $$
  SELECT datediff(p_unit, p_start, timestamp '1900-01-01' + p_end * interval '1 day') $$;
CREATE OR REPLACE FUNCTION dateadd(p_unit text, p_n numeric, p_date integer) RETURNS timestamp LANGUAGE sql IMMUTABLE AS $$
  SELECT dateadd(p_unit, p_n, timestamp '1900-01-01' + p_date * interval '1 day') $$;
-- DATETIME as a type name (CAST, DECLARE), and datetime + n days.
DO $$ BEGIN CREATE DOMAIN datetime AS timestamp; EXCEPTION WHEN duplicate_object THEN NULL; END $$;
CREATE OR REPLACE FUNCTION tsql_adddays(p_date timestamp, p_days integer) RETURNS timestamp LANGUAGE sql IMMUTABLE AS $$ SELECT p_date + p_days * interval '1 day' $$;
DO $$ BEGIN CREATE OPERATOR + (LEFTARG = timestamp, RIGHTARG = integer, FUNCTION = tsql_adddays); EXCEPTION WHEN duplicate_function THEN NULL; END $$;
-- Key statistics: COUNT gives int, and SUM of whole numbers gives int (of bigint, bigint), as in SQL Server;
-- PostgreSQL's count and sum give bigint. The translator calls these for COUNT( and SUM(.
CREATE OR REPLACE FUNCTION tsql_count_value(p_count integer, p_value anyelement) RETURNS integer LANGUAGE sql IMMUTABLE STRICT AS $$ SELECT p_count + 1 $$;
CREATE OR REPLACE FUNCTION tsql_sum_smallint(p_sum integer, p_value smallint) RETURNS integer LANGUAGE sql IMMUTABLE AS $$
  SELECT CASE WHEN p_value IS NULL THEN p_sum ELSE COALESCE(p_sum, 0) + p_value END $$;
CREATE OR REPLACE AGGREGATE tsql_count(*) (SFUNC = int4inc, STYPE = integer, INITCOND = '0');
CREATE OR REPLACE AGGREGATE tsql_count(anyelement) (SFUNC = tsql_count_value, STYPE = integer, INITCOND = '0');
CREATE OR REPLACE AGGREGATE tsql_sum(smallint) (SFUNC = tsql_sum_smallint, STYPE = integer);
CREATE OR REPLACE AGGREGATE tsql_sum(integer) (SFUNC = int4pl, STYPE = integer);
CREATE OR REPLACE AGGREGATE tsql_sum(bigint) (SFUNC = int8pl, STYPE = bigint);
CREATE OR REPLACE AGGREGATE tsql_sum(numeric) (SFUNC = numeric_add, STYPE = numeric);
CREATE OR REPLACE AGGREGATE tsql_sum(real) (SFUNC = float4pl, STYPE = real);
CREATE OR REPLACE AGGREGATE tsql_sum(double precision) (SFUNC = float8pl, STYPE = double precision);
