-- Session database: the save of the campaign in progress.
-- Plain SQLite. Every statement is idempotent (IF NOT EXISTS), so the script can also be run over
-- an existing Session database to add anything it lacks.
-- Column order follows the positional INSERTs; column names follow the readers.
-- No foreign keys are declared: a save stores references that are resolved by the loader
-- (a Deadnaut's location is 1, its rank and branch 0, a template reference may be -1).
-- session_artifacts and session_agent_templates take INSERT OR IGNORE followed by
-- last_insert_rowid(), so they carry no constraint beside their id.

-- Domain, sector, locations ------------------------------------------------------------------

CREATE TABLE IF NOT EXISTS session_domains (
	id          INTEGER PRIMARY KEY,
	template_id INTEGER,
	name        TEXT,
	"desc"      TEXT
);

CREATE TABLE IF NOT EXISTS session_sectors (
	id          INTEGER PRIMARY KEY,
	template_id INTEGER,
	coord       TEXT,
	domain      INTEGER
);

CREATE TABLE IF NOT EXISTS session_locations (
	id          INTEGER PRIMARY KEY,
	template_id INTEGER,
	name        TEXT,
	sector      INTEGER
);

CREATE TABLE IF NOT EXISTS session_locations_security_factors (
	location INTEGER,
	factor   TEXT,
	"value"  INTEGER
);

CREATE TABLE IF NOT EXISTS session_locations_power_factors (
	location INTEGER,
	factor   TEXT,
	"value"  INTEGER
);

CREATE TABLE IF NOT EXISTS session_partitions (
	id                   INTEGER PRIMARY KEY,
	template_id          INTEGER,
	template_form_id     INTEGER,
	template_layout_id   INTEGER,
	inaccessible         INTEGER,
	name                 TEXT,
	short_name           TEXT,
	full_name            TEXT,
	structural_integrity INTEGER,
	x1                   REAL,
	y1                   REAL,
	w                    REAL,
	h                    REAL,
	is_hatch             INTEGER,
	location             INTEGER,
	layout_id            INTEGER
);

CREATE TABLE IF NOT EXISTS session_partitions_connections (
	p1 INTEGER,
	p2 INTEGER
);

-- One row per occupied point; a large artifact has a row for each of its points.
CREATE TABLE IF NOT EXISTS session_locations_artifacts (
	location INTEGER,
	artifact INTEGER,
	x        INTEGER,
	y        INTEGER,
	UNIQUE (location, x, y)
);

-- Artifacts (read by position: the first nine columns keep this order) -----------------------

CREATE TABLE IF NOT EXISTS session_artifacts (
	id                    INTEGER PRIMARY KEY,
	template_id           INTEGER,
	name                  TEXT,
	plural_name           TEXT,
	base_cost             REAL,
	cost_modifier         REAL,
	equipment_label       TEXT,
	body_part_category_id INTEGER,
	body_composition_id   INTEGER
);

CREATE TABLE IF NOT EXISTS session_artifacts_component_templates (
	artifact              INTEGER,
	component_template_id INTEGER
);

-- Campaign and missions ----------------------------------------------------------------------

CREATE TABLE IF NOT EXISTS session_campaigns (
	id          INTEGER PRIMARY KEY,
	template_id INTEGER,
	name        TEXT,
	domain      INTEGER
);

CREATE TABLE IF NOT EXISTS session_missions (
	id                        INTEGER PRIMARY KEY,
	name                      TEXT,
	"desc"                    TEXT,
	"date"                    TEXT,
	is_complete               INTEGER,
	"level"                   INTEGER,
	goal_portals              INTEGER,
	goal_artifacts            INTEGER,
	goal_all_threats          INTEGER,
	goal_shiplog              INTEGER,
	goal_investigate_all      INTEGER,
	goal_power_control_repair INTEGER,
	campaign                  INTEGER,
	location                  INTEGER
);

CREATE TABLE IF NOT EXISTS session_missions_shiplogs (
	mission INTEGER,
	entry   TEXT
);

CREATE TABLE IF NOT EXISTS session_missions_transcripts (
	mission INTEGER,
	entry   TEXT
);

-- Agent templates ----------------------------------------------------------------------------

CREATE TABLE IF NOT EXISTS session_agent_templates (
	id                         INTEGER PRIMARY KEY,
	parent_template_id         INTEGER,
	base_agent_type            TEXT,
	base_variant_type          TEXT,
	source_template_id         INTEGER,
	max_vawg_allocation        INTEGER,
	can_wield_artifacts        INTEGER,
	can_wear_suit              INTEGER,
	morphology                 TEXT,
	display_name               TEXT,
	name                       TEXT,
	"desc"                     TEXT,
	defining_culture_primary   TEXT,
	defining_culture_secondary TEXT
);

CREATE TABLE IF NOT EXISTS session_agent_templates_att_biases (
	agent INTEGER,
	att   TEXT,
	bias  TEXT
);

CREATE TABLE IF NOT EXISTS session_agent_templates_body_part_augments (
	agent                     INTEGER,
	root_artifact_template_id INTEGER,
	weight                    INTEGER
);

CREATE TABLE IF NOT EXISTS session_agent_templates_body_part_skin_components (
	agent                      INTEGER,
	root_component_template_id INTEGER
);

CREATE TABLE IF NOT EXISTS session_agent_templates_body_part_wep_components (
	agent                      INTEGER,
	root_component_template_id INTEGER
);

CREATE TABLE IF NOT EXISTS session_agent_templates_body_part_skin_effect_vulns (
	agent INTEGER,
	vuln  TEXT
);

CREATE TABLE IF NOT EXISTS session_agent_templates_body_part_skin_method_vulns (
	agent INTEGER,
	vuln  TEXT
);

CREATE TABLE IF NOT EXISTS session_agent_templates_body_part_symmetries (
	agent       INTEGER,
	"value"     TEXT,
	is_symmetry INTEGER
);

CREATE TABLE IF NOT EXISTS session_agent_templates_body_part_templates (
	agent            INTEGER,
	root_artifact_id INTEGER,
	weight           INTEGER
);

CREATE TABLE IF NOT EXISTS session_agent_templates_characteristic_biases (
	agent          INTEGER,
	characteristic TEXT,
	bias           TEXT
);

CREATE TABLE IF NOT EXISTS session_agent_templates_compositions (
	agent   INTEGER,
	"value" TEXT,
	weight  INTEGER
);

CREATE TABLE IF NOT EXISTS session_agent_templates_culture_biases (
	agent   INTEGER,
	culture TEXT,
	bias    TEXT
);

CREATE TABLE IF NOT EXISTS session_agent_templates_damage_effect_def (
	agent  INTEGER,
	effect TEXT,
	weight INTEGER
);

CREATE TABLE IF NOT EXISTS session_agent_templates_damage_effect_off (
	agent  INTEGER,
	effect TEXT,
	weight INTEGER
);

-- The damage method tables keep the column name "effect"; it holds a damage method name.
CREATE TABLE IF NOT EXISTS session_agent_templates_damage_method_def (
	agent  INTEGER,
	effect TEXT,
	weight INTEGER
);

CREATE TABLE IF NOT EXISTS session_agent_templates_damage_method_off (
	agent  INTEGER,
	effect TEXT,
	weight INTEGER
);

CREATE TABLE IF NOT EXISTS session_agent_templates_gender_weights (
	agent  INTEGER,
	gender TEXT,
	weight REAL
);

CREATE TABLE IF NOT EXISTS session_agent_templates_minmax_atts (
	agent INTEGER,
	vawg  TEXT,
	"min" INTEGER,
	"max" INTEGER
);

CREATE TABLE IF NOT EXISTS session_agent_templates_minmax_body_parts (
	agent             INTEGER,
	root_body_part_id INTEGER,
	"min"             INTEGER,
	"max"             INTEGER
);

CREATE TABLE IF NOT EXISTS session_agent_templates_motilities (
	agent    INTEGER,
	motility TEXT,
	weight   INTEGER
);

CREATE TABLE IF NOT EXISTS session_agent_templates_sizes (
	agent   INTEGER,
	"value" TEXT,
	weight  INTEGER
);

CREATE TABLE IF NOT EXISTS session_agent_templates_accessible_artifacts (
	agent    INTEGER,
	artifact INTEGER
);

-- Agents (host crew and Deadnauts) -----------------------------------------------------------

CREATE TABLE IF NOT EXISTS session_agents (
	id                INTEGER PRIMARY KEY,
	template_dbref    INTEGER,
	first_name        TEXT,
	second_name       TEXT,
	gender            TEXT,
	age               INTEGER,
	vigor             INTEGER,
	acuity            INTEGER,
	wits              INTEGER,
	grit              INTEGER,
	sit_collapse      INTEGER,
	sit_isolation     INTEGER,
	sit_death         INTEGER,
	sit_confinement   INTEGER,
	sit_combat        INTEGER,
	is_dead           INTEGER,
	rank_id           INTEGER,
	branch_id         INTEGER,
	location_dbref    INTEGER,
	how_died          TEXT,
	is_deadnaut       INTEGER,
	portrait_filename TEXT,
	mutation_rate     REAL
);

CREATE TABLE IF NOT EXISTS session_agents_backstory_attrib_adj (
	attrib_id   INTEGER,
	phase_id    INTEGER,
	rostered_dn INTEGER
);

CREATE TABLE IF NOT EXISTS session_agents_backstory_situation_adj (
	sit_adj_id  INTEGER,
	phase_id    INTEGER,
	rostered_dn INTEGER
);

CREATE TABLE IF NOT EXISTS session_agents_backstory_flaws (
	flaw_id     INTEGER,
	phase_id    INTEGER,
	rostered_dn INTEGER
);

CREATE TABLE IF NOT EXISTS session_agents_backstory_relmods (
	relmod_id   INTEGER,
	phase_id    INTEGER,
	rostered_dn INTEGER
);

CREATE TABLE IF NOT EXISTS session_agents_backstory_trainers (
	trainer_id  INTEGER,
	phase_id    INTEGER,
	rostered_dn INTEGER
);

CREATE TABLE IF NOT EXISTS session_agents_crewlogs (
	agent        INTEGER,
	entry_number INTEGER,
	"desc"       TEXT,
	"function"   TEXT,
	"date"       TEXT
);

CREATE TABLE IF NOT EXISTS session_artifacts_crewlogs (
	artifact     INTEGER,
	agent_of_log INTEGER
);

CREATE TABLE IF NOT EXISTS session_artifacts_corpses (
	artifact INTEGER,
	agent    INTEGER
);

CREATE TABLE IF NOT EXISTS session_agents_mutation_results (
	agent  INTEGER,
	result TEXT
);

CREATE TABLE IF NOT EXISTS session_agents_death_strings (
	agent  INTEGER,
	result TEXT
);

CREATE TABLE IF NOT EXISTS session_agents_equipped (
	agent    INTEGER,
	artifact INTEGER,
	slot     TEXT
);

CREATE TABLE IF NOT EXISTS session_agents_relationships (
	agent       INTEGER,
	other_agent INTEGER,
	score       INTEGER
);

-- Artifacts linked to agent templates ----------------------------------------------------------

CREATE TABLE IF NOT EXISTS session_artifacts_starting_agents (
	artifact_ref INTEGER,
	agent_ref    INTEGER
);

CREATE TABLE IF NOT EXISTS session_artifacts_totem_agents (
	artifact_ref INTEGER,
	agent_ref    INTEGER
);

CREATE TABLE IF NOT EXISTS session_artifacts_portal_agents (
	artifact_ref INTEGER,
	agent_ref    INTEGER,
	weight       INTEGER
);

-- Knowledge, market, statistics and key/value data ----------------------------------------------

CREATE TABLE IF NOT EXISTS session_knowledge (
	id                   INTEGER PRIMARY KEY,
	domain               INTEGER,
	incidental_knowledge INTEGER,
	cloning_bill         INTEGER,
	siphoned             INTEGER
);

CREATE TABLE IF NOT EXISTS session_partitions_knowledge (
	"partition"    INTEGER,
	known_property TEXT
);

CREATE TABLE IF NOT EXISTS session_locations_knowledge (
	location INTEGER,
	prop     TEXT
);

CREATE TABLE IF NOT EXISTS session_missions_knowledge (
	mission INTEGER,
	prop    TEXT
);

CREATE TABLE IF NOT EXISTS session_agents_knowledge (
	agent INTEGER,
	prop  TEXT
);

CREATE TABLE IF NOT EXISTS session_agent_templates_knowledge (
	agent INTEGER,
	prop  TEXT
);

CREATE TABLE IF NOT EXISTS session_artifacts_market (
	artifact  INTEGER,
	knowledge INTEGER
);

CREATE TABLE IF NOT EXISTS session_artifacts_purchased (
	artifact  INTEGER,
	knowledge INTEGER
);

CREATE TABLE IF NOT EXISTS session_stats_deadnauts (
	agent_full_name TEXT,
	stat_name       TEXT,
	"value"         REAL
);

-- Both columns TEXT, so a value such as '2' stays text.
CREATE TABLE IF NOT EXISTS session_misc_data (
	"key"   TEXT PRIMARY KEY,
	"value" TEXT
);

-- Views read by the loader. The loaders walk the rows grouped by the first key of each ORDER BY.

CREATE VIEW IF NOT EXISTS vw_session_partitions AS
	SELECT id, template_id, template_form_id, template_layout_id, inaccessible, name, short_name, full_name,
	       structural_integrity, x1, y1, w, h, is_hatch, location, layout_id
	FROM session_partitions
	ORDER BY location, id;

CREATE VIEW IF NOT EXISTS vw_session_locations_artifacts AS
	SELECT location, artifact, x, y
	FROM session_locations_artifacts
	ORDER BY location, rowid;

CREATE VIEW IF NOT EXISTS vw_session_artifacts_component_templates AS
	SELECT artifact, component_template_id
	FROM session_artifacts_component_templates
	ORDER BY component_template_id, artifact, rowid;

CREATE VIEW IF NOT EXISTS vw_session_agent_templates_accessible_artifacts AS
	SELECT agent, artifact
	FROM session_agent_templates_accessible_artifacts
	ORDER BY agent, rowid;

CREATE VIEW IF NOT EXISTS vw_session_artifacts_starting_agents AS
	SELECT agent_ref AS agent_template_dbref, artifact_ref AS start_marker_dbref
	FROM session_artifacts_starting_agents
	ORDER BY agent_ref, rowid;

CREATE VIEW IF NOT EXISTS vw_session_artifacts_totem_agents AS
	SELECT agent_ref AS agent_template_dbref, artifact_ref AS totem_marker_dbref
	FROM session_artifacts_totem_agents
	ORDER BY agent_ref, rowid;

-- The view's name is spelt "portral" where the loader reads it.
CREATE VIEW IF NOT EXISTS vw_session_artifacts_portral_agents AS
	SELECT agent_ref AS agent_template_dbref, artifact_ref AS portal_marker_dbref, weight
	FROM session_artifacts_portal_agents
	ORDER BY agent_ref, rowid;

CREATE VIEW IF NOT EXISTS vw_session_agents_crewlogs AS
	SELECT agent, entry_number, "desc", "function", "date"
	FROM session_agents_crewlogs
	ORDER BY agent, entry_number, rowid;

-- Every host crew member, living or dead; loaded in id order, which keeps each location's crew together.
CREATE VIEW IF NOT EXISTS vw_session_agents_deadcrew AS
	SELECT * FROM session_agents
	WHERE is_deadnaut = 0
	ORDER BY id;

CREATE VIEW IF NOT EXISTS vw_session_agents_deadnauts AS
	SELECT * FROM session_agents
	WHERE is_deadnaut = 1
	ORDER BY id;

CREATE VIEW IF NOT EXISTS vw_session_agents_knowledge AS
	SELECT agent, prop
	FROM session_agents_knowledge
	ORDER BY agent, rowid;
