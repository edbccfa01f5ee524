-- User database: the player's roster of Deadnauts and the user key/value settings.
-- Plain SQLite. Every statement is idempotent (IF NOT EXISTS), so the script can also be run over
-- an existing User database to add anything it lacks.
-- Column order follows the positional INSERTs; column names follow the readers.

-- One row per rostered Deadnaut (INSERT INTO rostered_crew VALUES (null, ...), 17 values).
CREATE TABLE IF NOT EXISTS rostered_crew (
	roster_id             INTEGER PRIMARY KEY,
	template_id           INTEGER,
	first_name            TEXT,
	second_name           TEXT,
	age                   INTEGER,
	gender                TEXT,
	vigor                 INTEGER,
	acuity                INTEGER,
	wits                  INTEGER,
	grit                  INTEGER,
	situation_isolation   INTEGER,
	situation_collapse    INTEGER,
	situation_combat      INTEGER,
	situation_death       INTEGER,
	situation_confinement INTEGER,
	active                INTEGER,
	portrait_filename     TEXT
);

-- Backstory options of a rostered Deadnaut (INSERT INTO {0} VALUES (@option, @phase_id, @roster_id)).
-- Deleting the Deadnaut deletes its options (the delete turns foreign keys on first).
CREATE TABLE IF NOT EXISTS rostered_crew_backstory_attrib_adj (
	attrib_id   INTEGER,
	phase_id    INTEGER,
	rostered_dn INTEGER REFERENCES rostered_crew (roster_id) ON DELETE CASCADE
);

CREATE TABLE IF NOT EXISTS rostered_crew_backstory_situation_adj (
	sit_adj_id  INTEGER,
	phase_id    INTEGER,
	rostered_dn INTEGER REFERENCES rostered_crew (roster_id) ON DELETE CASCADE
);

CREATE TABLE IF NOT EXISTS rostered_crew_backstory_flaws (
	flaw_id     INTEGER,
	phase_id    INTEGER,
	rostered_dn INTEGER REFERENCES rostered_crew (roster_id) ON DELETE CASCADE
);

CREATE TABLE IF NOT EXISTS rostered_crew_backstory_relmods (
	relmod_id   INTEGER,
	phase_id    INTEGER,
	rostered_dn INTEGER REFERENCES rostered_crew (roster_id) ON DELETE CASCADE
);

CREATE TABLE IF NOT EXISTS rostered_crew_backstory_trainers (
	trainer_id  INTEGER,
	phase_id    INTEGER,
	rostered_dn INTEGER REFERENCES rostered_crew (roster_id) ON DELETE CASCADE
);

CREATE INDEX IF NOT EXISTS ix_rostered_crew_backstory_attrib_adj ON rostered_crew_backstory_attrib_adj (rostered_dn);
CREATE INDEX IF NOT EXISTS ix_rostered_crew_backstory_situation_adj ON rostered_crew_backstory_situation_adj (rostered_dn);
CREATE INDEX IF NOT EXISTS ix_rostered_crew_backstory_flaws ON rostered_crew_backstory_flaws (rostered_dn);
CREATE INDEX IF NOT EXISTS ix_rostered_crew_backstory_relmods ON rostered_crew_backstory_relmods (rostered_dn);
CREATE INDEX IF NOT EXISTS ix_rostered_crew_backstory_trainers ON rostered_crew_backstory_trainers (rostered_dn);

-- User key/value data (unlocked campaigns ...). Both columns TEXT, so a value such as '2' stays text.
CREATE TABLE IF NOT EXISTS user_misc_data (
	"key"   TEXT PRIMARY KEY,
	"value" TEXT
);

-- Views read when the roster loads. Options keep the order they were written in.
CREATE VIEW IF NOT EXISTS vwRoster AS
	SELECT roster_id, template_id, first_name, second_name, age, gender,
	       vigor, acuity, wits, grit,
	       situation_isolation, situation_collapse, situation_combat, situation_death, situation_confinement,
	       active, portrait_filename
	FROM rostered_crew
	ORDER BY roster_id;

CREATE VIEW IF NOT EXISTS vwRosterBackstoryAttrib AS
	SELECT rostered_dn, phase_id, attrib_id FROM rostered_crew_backstory_attrib_adj ORDER BY rowid;

CREATE VIEW IF NOT EXISTS vwRosterBackstorySitAdj AS
	SELECT rostered_dn, phase_id, sit_adj_id FROM rostered_crew_backstory_situation_adj ORDER BY rowid;

CREATE VIEW IF NOT EXISTS vwRosterBackstoryFlaws AS
	SELECT rostered_dn, phase_id, flaw_id FROM rostered_crew_backstory_flaws ORDER BY rowid;

CREATE VIEW IF NOT EXISTS vwRosterBackstoryRelmods AS
	SELECT rostered_dn, phase_id, relmod_id FROM rostered_crew_backstory_relmods ORDER BY rowid;

CREATE VIEW IF NOT EXISTS vwRosterBackstoryTrainers AS
	SELECT rostered_dn, phase_id, trainer_id FROM rostered_crew_backstory_trainers ORDER BY rowid;
