-- Core content database: the read-only templates the game loads once at startup
-- (RootTemplateManager.Initialise).
--
-- Layout: plain tables hold the rows; every vw* object the code reads is a VIEW over them, with
-- its columns named exactly as the loaders read them. The loaders run
--     Select * FROM <view>                                  (most views)
--     Select * FROM <view> WHERE <package column> IN (1)    (views filtered by package)
-- and look columns up by name.
--
-- Conventions:
--   * enum values are stored as the C# member names (parsed with Enum.Parse, ignoring case);
--   * booleans are INTEGER 0/1;
--   * is_corpse, is_trinket and is_start_marker count by presence: 1 means set, NULL means not set;
--   * every row belongs to package 1, the only package the game activates;
--   * views whose loader groups rows by id (actions, skills, agents, damage effects and methods)
--     are ordered by that id.
--
-- Sections:  1 packages   2 actions   3 cultures   4 characteristics   5 artifact properties
--            6 components   7 artifacts   8 backstory   9 agents   10 chatter and descriptions
--            11 partitions   12 locations and crew   13 sectors and domains   14 campaigns
--            15 words   16 views named by code that nothing calls


-- =================================================================================================
-- 1. PACKAGES
-- =================================================================================================

CREATE TABLE package (
	id      INTEGER PRIMARY KEY,
	name    TEXT NOT NULL
);
INSERT INTO package VALUES (1, 'eng');

CREATE VIEW vwPackages AS SELECT id, name FROM package ORDER BY id;


-- =================================================================================================
-- 2. ACTIONS (ActionManager.ACTIONS: one action per member, each with at least one attribute row)
-- =================================================================================================

CREATE TABLE action (
	id          INTEGER PRIMARY KEY,
	name        TEXT NOT NULL UNIQUE,
	"desc"      TEXT NOT NULL,
	package_id  INTEGER NOT NULL DEFAULT 1 REFERENCES package(id)
);
INSERT INTO action (id, name, "desc") VALUES
	(1,  'MOVE',          'Move to another position.'),
	(2,  'ATTACK',        'Attack a target with the equipped weapon.'),
	(3,  'HACK',          'Break into a door, console or system.'),
	(4,  'PING',          'Send out an active sensor sweep.'),
	(5,  'PROTECT',       'Shield yourself and those nearby.'),
	(6,  'INVESTIGATE',   'Examine a clue, corpse or artifact.'),
	(7,  'RESEARCH',      'Study what has been found.'),
	(8,  'DETECT',        'Notice what is hidden nearby.'),
	(9,  'COUNTERATTACK', 'Strike back when attacked.'),
	(10, 'DODGE',         'Avoid an incoming attack.'),
	(11, 'HIDE',          'Stay out of sight.'),
	(12, 'DOWNLOAD',      'Copy data from a terminal.');

CREATE TABLE action_attribute (
	action_id       INTEGER NOT NULL REFERENCES action(id),
	attribute_name  TEXT NOT NULL,          -- AgentTemplate.Attributes
	bonus           INTEGER NOT NULL,
	PRIMARY KEY (action_id, attribute_name)
);
INSERT INTO action_attribute VALUES
	(1, 'VIGOR', 1),
	(2, 'VIGOR', 1),  (2, 'ACUITY', 1),
	(3, 'WITS', 2),
	(4, 'ACUITY', 2),
	(5, 'GRIT', 2),
	(6, 'WITS', 1),   (6, 'ACUITY', 1),
	(7, 'WITS', 2),
	(8, 'ACUITY', 2),
	(9, 'VIGOR', 1),  (9, 'GRIT', 1),
	(10, 'ACUITY', 1), (10, 'VIGOR', 1),
	(11, 'WITS', 1),  (11, 'GRIT', 1),
	(12, 'WITS', 2);

CREATE VIEW vwActionAttributes AS
	SELECT a.id AS action_id, a.name AS action_name, a."desc" AS action_desc,
	       aa.attribute_name AS attribute_name, aa.bonus AS bonus, a.package_id AS package_id
	FROM action a JOIN action_attribute aa ON aa.action_id = a.id
	ORDER BY a.id, aa.attribute_name;


-- =================================================================================================
-- 3. CULTURES (the name column is parsed as the enum member)
-- =================================================================================================

CREATE TABLE culture_aspect (
	id      INTEGER PRIMARY KEY,
	name    TEXT NOT NULL UNIQUE,           -- CultureManager.AgentCultureAspects
	"desc"  TEXT NOT NULL
);
INSERT INTO culture_aspect VALUES
	(1,  'TRUST',         'Keeps its word and expects others to keep theirs'),
	(2,  'DECEIT',        'Treats every agreement as a move in a longer game'),
	(3,  'PEACEFUL',      'Settles its differences without bloodshed'),
	(4,  'INDUSTRIAL',    'Strips worlds bare to feed its factories'),
	(5,  'ENVIRONMENTAL', 'Tends its worlds as carefully as its own bodies'),
	(6,  'EXPANSIONIST',  'Always reaching for the next system'),
	(7,  'INDIVIDUALIST', 'Prizes the self above the group'),
	(8,  'SOCIALIST',     'Shares everything, down to the last ration'),
	(9,  'ISOLATIONIST',  'Keeps to its own space and wants to be left alone'),
	(10, 'AGGRESSION',    'Answers every slight with force');

CREATE TABLE culture_dimension (
	id      INTEGER PRIMARY KEY,
	name    TEXT NOT NULL UNIQUE,           -- CultureManager.AgentCultureDimensions
	low     INTEGER NOT NULL REFERENCES culture_aspect(id),
	high    INTEGER NOT NULL REFERENCES culture_aspect(id)
);
INSERT INTO culture_dimension VALUES
	(1, 'TRUSTWORTHINESS',  2, 1),
	(2, 'PEACEFULNESS',    10, 3),
	(3, 'ENVIRONMENTALIST', 4, 5),
	(4, 'EXPANSIONIST',     9, 6),
	(5, 'SOCIALIST',        7, 8);

CREATE VIEW vwCultureAspects    AS SELECT id, name, "desc" FROM culture_aspect ORDER BY id;
CREATE VIEW vwCultureDimensions AS SELECT id, name, low, high FROM culture_dimension ORDER BY id;


-- =================================================================================================
-- 4. CHARACTERISTICS, BODY SIZES, MOTILITIES (the name column is parsed as the enum member)
-- =================================================================================================

CREATE TABLE characteristic_aspect (
	id      INTEGER PRIMARY KEY,
	name    TEXT NOT NULL UNIQUE,           -- CharacteristicsManager.AgentCharacteristics
	"desc"  TEXT NOT NULL
);
INSERT INTO characteristic_aspect VALUES
	(1,  'SLOW',             'Slow to react'),
	(2,  'FAST',             'Quick to react'),
	(3,  'GENTLE',           'Rarely does more harm than it must'),
	(4,  'VICIOUS',          'Does as much harm as it can'),
	(5,  'LOOSE',            'Acts alone'),
	(6,  'TIGHT',            'Acts as a group'),
	(7,  'INDEPENDENT',      'Answers to nothing'),
	(8,  'CONTROLLED',       'Directed by something else'),
	(9,  'PHYSICAL',         'Hurt by ordinary means'),
	(10, 'ARTIFACT',         'Hurt only by special means'),
	(11, 'PREDICTABLE',      'Follows a pattern'),
	(12, 'UNPREDICTABLE',    'Follows no pattern'),
	(13, 'COMPREHENSIBLE',   'Its purpose can be understood'),
	(14, 'INCOMPREHENSIBLE', 'Its purpose cannot be understood'),
	(15, 'MESMERISING',      'Draws the eye'),
	(16, 'TERRIFYING',       'Drives the mind away'),
	(17, 'DRAG_AWAY',        'Drags its victims away'),
	(18, 'NO_DRAG',          'Leaves its victims where they fall'),
	(19, 'REGENERATE',       'Heals its wounds'),
	(20, 'NO_REGENERATE',    'Keeps its wounds'),
	(21, 'RESURRECT',        'Rises again after death'),
	(22, 'NO_RESURRECT',     'Stays dead');

CREATE TABLE characteristic_dimension (
	id      INTEGER PRIMARY KEY,
	name    TEXT NOT NULL UNIQUE,           -- CharacteristicsManager.AgentCharacteristicDimensions
	low     INTEGER NOT NULL REFERENCES characteristic_aspect(id),
	high    INTEGER NOT NULL REFERENCES characteristic_aspect(id)
);
INSERT INTO characteristic_dimension VALUES
	(1,  'HOSTILITY',      1,  2),
	(2,  'BRUTALITY',      3,  4),
	(3,  'COORDINATION',   5,  6),
	(4,  'CONTROL',        7,  8),
	(5,  'VULNERABILITY',  9, 10),
	(6,  'PATTERN',       11, 12),
	(7,  'MYSTERY',       13, 14),
	(8,  'HORROR',        15, 16),
	(9,  'DRAGGING',      17, 18),
	(10, 'REGENERATION',  19, 20),
	(11, 'RESURRECTION',  21, 22);

CREATE TABLE body_size (
	id      INTEGER PRIMARY KEY,
	name    TEXT NOT NULL UNIQUE,           -- CharacteristicsManager.AgentSizes
	"desc"  TEXT NOT NULL,
	"rank"  INTEGER NOT NULL
);
INSERT INTO body_size VALUES
	(1, 'TINY',   'Small enough to hide in a vent',    1),
	(2, 'SMALL',  'Smaller than a person',             2),
	(3, 'MEDIUM', 'About the size of a person',        3),
	(4, 'LARGE',  'Larger than a person',              4),
	(5, 'HUGE',   'Barely fits through a doorway',     5);

CREATE TABLE motility (
	id      INTEGER PRIMARY KEY,
	name    TEXT NOT NULL UNIQUE,           -- CharacteristicsManager.AgentMotilities
	"desc"  TEXT NOT NULL
);
INSERT INTO motility VALUES
	(1, 'GROUND',     'Walks or crawls'),
	(2, 'AERIAL',     'Flies'),
	(3, 'JUMPING',    'Leaps long distances'),
	(4, 'INSTANT',    'Appears where it wants to be'),
	(5, 'FLAT',       'Slides along surfaces'),
	(6, 'SUBAQUATIC', 'Swims through liquid');

CREATE VIEW vwCharacteristicAspects    AS SELECT id, name, "desc" FROM characteristic_aspect ORDER BY id;
CREATE VIEW vwCharacteristicDimensions AS SELECT id, name, low, high FROM characteristic_dimension ORDER BY id;
CREATE VIEW vwBodySizes                AS SELECT id, name, "desc", "rank" FROM body_size ORDER BY id;
CREATE VIEW vwMotilities               AS SELECT id, name, "desc" FROM motility ORDER BY id;


-- =================================================================================================
-- 5. ARTIFACT PROPERTIES: body parts, compositions, damage, slots, detection
-- =================================================================================================

-- Ids start at 1: saves store -1 for "no body part / no composition".
CREATE TABLE body_part_category (
	id                      INTEGER PRIMARY KEY,
	name                    TEXT NOT NULL UNIQUE,   -- ArtifactTemplateManager.BodyParts
	plural_name             TEXT NOT NULL,
	"desc"                  TEXT NOT NULL,
	important_if_more_than  INTEGER NOT NULL,       -- a count outside these bounds is worth mentioning
	important_if_less_than  INTEGER NOT NULL
);
INSERT INTO body_part_category VALUES
	(1,  'Body',    'Bodies',   'The trunk that everything else is attached to', 1, 1),
	(2,  'Arm',     'Arms',     'A limb for grasping and striking',              2, 2),
	(3,  'Leg',     'Legs',     'A limb for standing and moving',                2, 2),
	(4,  'Hand',    'Hands',    'The end of an arm',                             2, 2),
	(5,  'Foot',    'Feet',     'The end of a leg',                              2, 2),
	(6,  'Head',    'Heads',    'Holds the main sense organs',                   1, 1),
	(7,  'Eye',     'Eyes',     'A light sensing organ',                         2, 2),
	(8,  'Ear',     'Ears',     'A sound sensing organ',                         2, 2),
	(9,  'Wing',    'Wings',    'A limb for flight',                             0, 0),
	(10, 'Skin',    'Skins',    'The outer covering of the body',                1, 1),
	(11, 'Nose',    'Noses',    'A scent sensing organ',                         1, 1),
	(12, 'Augment', 'Augments', 'An organ or implant that adds a sense',         0, 0);

-- At most one primary parent per child. Hands and feet copy their count from their primary parent.
CREATE TABLE body_part_connection (
	child       INTEGER NOT NULL REFERENCES body_part_category(id),
	parent      INTEGER NOT NULL REFERENCES body_part_category(id),
	is_primary  INTEGER NOT NULL,
	PRIMARY KEY (child, parent)
);
INSERT INTO body_part_connection VALUES
	(2, 1, 1), (3, 1, 1), (4, 2, 1), (5, 3, 1), (6, 1, 1), (7, 6, 1), (8, 6, 1),
	(9, 1, 1), (10, 1, 1), (11, 6, 1), (12, 1, 1), (12, 6, 0);

CREATE TABLE body_composition_category (
	id      INTEGER PRIMARY KEY,
	name    TEXT NOT NULL UNIQUE,           -- ArtifactTemplateManager.CompositionTypes
	"desc"  TEXT NOT NULL
);
INSERT INTO body_composition_category VALUES
	(1, 'Endoskeletal', 'Soft tissue over an internal skeleton'),
	(2, 'Exoskeletal',  'Soft tissue inside a hard shell'),
	(3, 'Hydrastatic',  'Held in shape by fluid pressure'),
	(4, 'Invisible',    'Cannot be seen by ordinary light'),
	(5, 'Ethereal',     'Barely of this world');

CREATE TABLE damage_critical (
	id      INTEGER PRIMARY KEY,
	name    TEXT NOT NULL UNIQUE,           -- ArtifactTemplateManager.DamageCriticals
	"desc"  TEXT NOT NULL
);
INSERT INTO damage_critical VALUES
	(1, 'SLOW',        'Movement is slowed'),
	(2, 'FLAMING',     'Set on fire'),
	(3, 'CONFUSION',   'Loses track of friend and foe'),
	(4, 'STUN',        'Cannot act for a moment'),
	(5, 'CHAIN',       'The damage jumps to a neighbour'),
	(6, 'PANIC',       'Flees in terror'),
	(7, 'PENETRATION', 'Passes through armour'),
	(8, 'DISSOLVE',    'Armour is eaten away'),
	(9, 'KNOCKBACK',   'Thrown backwards');

CREATE TABLE damage_effect (
	id      INTEGER PRIMARY KEY,
	name    TEXT NOT NULL UNIQUE,           -- ArtifactTemplateManager.DamageEffects
	"desc"  TEXT NOT NULL
);
INSERT INTO damage_effect VALUES
	(1, 'BASE',     'Plain physical harm'),
	(2, 'COLD',     'Freezes tissue and machinery'),
	(3, 'HEAT',     'Burns'),
	(4, 'CYBER',    'Corrupts electronics'),
	(5, 'NEURAL',   'Attacks the nervous system'),
	(6, 'SHOCK',    'Electrical discharge'),
	(7, 'CHEMICAL', 'Corrosive and toxic'),
	(8, 'SONIC',    'Pressure waves'),
	(9, 'SPECTRAL', 'Harm from beyond the physical');

CREATE TABLE damage_effect_critical (
	effect_id       INTEGER NOT NULL REFERENCES damage_effect(id),
	critical_name   TEXT NOT NULL REFERENCES damage_critical(name),
	weight          INTEGER NOT NULL,
	PRIMARY KEY (effect_id, critical_name)
);
INSERT INTO damage_effect_critical VALUES
	(2, 'SLOW', 20), (3, 'FLAMING', 20), (4, 'CONFUSION', 15), (5, 'PANIC', 15), (6, 'STUN', 15),
	(6, 'CHAIN', 10), (7, 'DISSOLVE', 20), (8, 'KNOCKBACK', 15), (9, 'PANIC', 20);

CREATE TABLE damage_method (
	id      INTEGER PRIMARY KEY,
	name    TEXT NOT NULL UNIQUE,           -- ArtifactTemplateManager.DamageMethods
	"desc"  TEXT NOT NULL
);
INSERT INTO damage_method VALUES
	(1, 'BALLISTIC', 'Projectiles'),
	(2, 'BLAST',     'Explosions'),
	(3, 'BEAM',      'Directed energy'),
	(4, 'MELEE',     'Blades, claws and fists');

CREATE TABLE damage_method_critical (
	method_id       INTEGER NOT NULL REFERENCES damage_method(id),
	critical_name   TEXT NOT NULL REFERENCES damage_critical(name),
	weight          INTEGER NOT NULL,
	PRIMARY KEY (method_id, critical_name)
);
INSERT INTO damage_method_critical VALUES
	(1, 'PENETRATION', 10), (2, 'KNOCKBACK', 20), (3, 'PENETRATION', 15), (4, 'STUN', 5);

CREATE TABLE slot_type (
	id      INTEGER PRIMARY KEY,
	name    TEXT NOT NULL UNIQUE,           -- ArtifactTemplateManager.AttachmentTypes
	"desc"  TEXT NOT NULL
);
INSERT INTO slot_type VALUES
	(1, 'WEAPONS', 'Weapon attachment points'),
	(2, 'DEFENSE', 'Shield and armour attachment points'),
	(3, 'SENSORS', 'Sensor attachment points'),
	(4, 'TECH',    'Tool attachment points');

CREATE TABLE detection_type (
	id      INTEGER PRIMARY KEY,
	name    TEXT NOT NULL UNIQUE,           -- ArtifactTemplateManager.DetectionTypes
	"desc"  TEXT NOT NULL
);
INSERT INTO detection_type VALUES
	(1, 'OPTICAL',  'Visible light'),
	(2, 'THERMAL',  'Heat'),
	(3, 'SOUND',    'Vibration and noise'),
	(4, 'SCENT',    'Airborne chemicals'),
	(5, 'RADIO',    'Radio emissions'),
	(6, 'SPECTRAL', 'Disturbances beyond the physical');

CREATE VIEW vwBodyPartCategories AS
	SELECT id, name, plural_name, "desc", important_if_more_than, important_if_less_than
	FROM body_part_category ORDER BY id;
CREATE VIEW vwBodyPartConnections       AS SELECT child, parent, is_primary FROM body_part_connection;
CREATE VIEW vwBodyCompositionCategories AS SELECT id, name, "desc" FROM body_composition_category ORDER BY id;
CREATE VIEW vwTemplateDamageCriticals AS
	SELECT id AS critical_id, name AS critical_name, "desc" AS critical_desc FROM damage_critical ORDER BY id;
-- One row per (effect, critical); an effect without criticals still gets one row with NULLs.
CREATE VIEW vwTemplateDamageEffects AS
	SELECT e.id AS effect_id, e.name AS effect_name, e."desc" AS effect_desc,
	       c.critical_name AS critical_name, COALESCE(c.weight, 0) AS weight
	FROM damage_effect e LEFT JOIN damage_effect_critical c ON c.effect_id = e.id
	ORDER BY e.id, c.critical_name;
CREATE VIEW vwTemplateDamageMethods AS
	SELECT m.id AS method_id, m.name AS method_name, m."desc" AS method_desc,
	       c.critical_name AS critical_name, COALESCE(c.weight, 0) AS weight
	FROM damage_method m LEFT JOIN damage_method_critical c ON c.method_id = m.id
	ORDER BY m.id, c.critical_name;
CREATE VIEW vwTemplateSlotTypes      AS SELECT id, name, "desc" FROM slot_type ORDER BY id;
CREATE VIEW vwTemplateDetectionTypes AS SELECT id, name, "desc" FROM detection_type ORDER BY id;


-- =================================================================================================
-- 6. COMPONENTS
-- An artifact is a list of components; every property of an artifact comes from its components.
-- vwTemplateComponentsCommonProperties decides which components exist; the other component views
-- only add properties to them.
-- Some generators look components up by name: the market wants "Trap module", "Shield base",
-- "Repulsion module", "Small recharger", "Short range booster", "Base lure", "Multiphasic sensor",
-- "Cloak base" and weapon add-ons whose names start with "Minor"; a name starting with "crew"
-- marks a crew log.
-- =================================================================================================

CREATE TABLE component (
	component_id                  INTEGER PRIMARY KEY,
	component_name                TEXT NOT NULL UNIQUE,
	component_desc                TEXT NOT NULL,
	package_id                    INTEGER NOT NULL DEFAULT 1 REFERENCES package(id),
	storage_needed                INTEGER,
	storage_provided              INTEGER,
	mag_storage_provided          INTEGER,
	active_range_min              INTEGER,
	active_range_max              INTEGER,
	passive_range_min             INTEGER,
	passive_range_max             INTEGER,
	active_power_use_min          INTEGER,
	active_power_use_max          INTEGER,
	passive_power_use_min         INTEGER,
	passive_power_use_max         INTEGER,
	power_generation_min          INTEGER,
	power_generation_max          INTEGER,
	power_generation_recharge     INTEGER,
	furniture_height              INTEGER,         -- > 0 makes the component furniture
	furniture_width               INTEGER,         -- 1 or 2 cells
	furniture_length              INTEGER,
	is_corpse                     INTEGER CHECK (is_corpse IS NULL OR is_corpse = 1),
	is_trinket                    INTEGER CHECK (is_trinket IS NULL OR is_trinket = 1),
	is_start_marker               INTEGER CHECK (is_start_marker IS NULL OR is_start_marker = 1),
	furniture_profile_short_name  TEXT              -- ArtifactTemplateManager.FurnitureProfiles; NULL = NONE
);

-- Body-part tissue
INSERT INTO component (component_id, component_name, component_desc) VALUES
	(101, 'Flesh',              'Ordinary living tissue'),
	(102, 'Claws',              'Hooked talons that tear'),
	(103, 'Fangs',              'Long teeth that pierce'),
	(104, 'Armoured hide',      'Overlapping plates of horn'),
	(105, 'Resistant membrane', 'A slick layer that shrugs off heat, cold and acid'),
	(106, 'Chameleon cells',    'Skin that takes on the colour around it'),
	(107, 'Keen senses',        'An organ tuned to sight and smell'),
	(108, 'Bony spines',        'Rows of sharpened bone'),
	(109, 'Sense organs',       'Eyes, ears and nose');

-- Suit parts: the shell powers the suit, the mounts give it attachment points
INSERT INTO component (component_id, component_name, component_desc, power_generation_min, power_generation_max, power_generation_recharge) VALUES
	(201, 'Suit shell',  'Sealed pressure suit with its own power pack', 100, 100, 5);
INSERT INTO component (component_id, component_name, component_desc) VALUES
	(202, 'Weapon mount',  'A hard point for a weapon'),
	(203, 'Shield mount',  'A hard point for a shield or armour'),
	(204, 'Sensor mount',  'A hard point for a sensor'),
	(205, 'Tech mount',    'A hard point for a tool');

-- Weapon bodies (plain damage only)
INSERT INTO component (component_id, component_name, component_desc, active_range_min, active_range_max, active_power_use_min, active_power_use_max, mag_storage_provided) VALUES
	(211, 'Rifle action',        'Long barrel and magazine feed',          6, 8,  5,  5, 30),
	(212, 'Pistol action',       'Short barrel and grip',                  4, 5,  3,  3, 12),
	(213, 'Beam emitter',        'Focusing array for a cutting beam',      6, 8, 10, 10, NULL),
	(214, 'Beam pistol emitter', 'A small handheld cutting beam',          4, 5,  6,  6, NULL),
	(215, 'Launcher tube',       'Fires explosive shells',                 5, 7, 15, 15, 6),
	(216, 'Grenade charge',      'A thrown explosive',                     3, 4,  5,  5, NULL),
	(217, 'Axe head',            'A heavy cutting head on a haft',         1, 1,  0,  0, NULL),
	(218, 'Knife blade',         'A short fighting blade',                 1, 1,  0,  0, NULL),
	(219, 'Scatter barrel',      'Fires a spread of pellets',              3, 4,  5,  5, 8),
	(220, 'Mine charge',         'An incendiary charge set to explode',    1, 1,  5,  5, NULL);

-- Weapon add-ons. The effect add-ons come before the method add-ons so a generated weapon takes
-- the effect it was asked for.
INSERT INTO component (component_id, component_name, component_desc) VALUES
	(221, 'Minor kinetic emitter',   'Adds force to every hit'),
	(222, 'Minor cryo emitter',      'Adds a freezing charge'),
	(223, 'Minor thermal emitter',   'Adds a burning charge'),
	(224, 'Minor virus injector',    'Adds a charge that corrupts electronics'),
	(225, 'Minor neural disruptor',  'Adds a charge that scrambles nerves'),
	(226, 'Minor shock coil',        'Adds an electrical charge'),
	(227, 'Minor acid sprayer',      'Adds a corrosive charge'),
	(228, 'Minor sonic resonator',   'Adds a pressure wave'),
	(229, 'Minor spectral lens',     'Adds a charge that harms the unseen'),
	(231, 'Minor ballistic charge',  'Heavier rounds'),
	(232, 'Minor beam focus',        'A tighter beam'),
	(233, 'Minor blast charge',      'A bigger explosion'),
	(234, 'Minor melee edge',        'A sharper edge'),
	(240, 'Trap module',             'Holds a charge until something walks over it');

-- Shields, armour plates and linings
INSERT INTO component (component_id, component_name, component_desc, active_range_min, active_range_max, active_power_use_min, active_power_use_max, passive_power_use_min, passive_power_use_max) VALUES
	(250, 'Shield base',     'A personal energy shield',               1, 1,  0,  0, 5, 5),
	(251, 'Field projector', 'Throws a protective field around others', 3, 4, 15, 15, 0, 0);
INSERT INTO component (component_id, component_name, component_desc) VALUES
	(252, 'Ballistic plate',   'Stops projectiles'),
	(253, 'Blast plate',       'Absorbs explosions'),
	(254, 'Beam plate',        'Reflects directed energy'),
	(255, 'Melee plate',       'Turns aside blades and claws'),
	(261, 'Kinetic lining',    'Padding against plain harm'),
	(262, 'Cryo lining',       'Keeps the cold out'),
	(263, 'Thermal lining',    'Keeps the heat out'),
	(264, 'Firewall lining',   'Shields electronics from corruption'),
	(265, 'Neural damper',     'Protects the nervous system'),
	(266, 'Insulation',        'Grounds electrical discharge'),
	(267, 'Chemical seal',     'Keeps corrosives out'),
	(268, 'Sonic baffle',      'Absorbs pressure waves'),
	(269, 'Spectral ward',     'Keeps out what should not be');

-- Repulsors, lures and power
INSERT INTO component (component_id, component_name, component_desc, active_range_min, active_range_max, passive_range_min, passive_range_max, active_power_use_min, active_power_use_max) VALUES
	(270, 'Repulsion module',    'Strengthens a repulsor push',             NULL, NULL, NULL, NULL, 5, 5),
	(271, 'Repulsor core',       'Pushes everything nearby away',           3, 3, NULL, NULL, 15, 15),
	(272, 'Base lure',           'Emits a signal that draws threats',       NULL, NULL, NULL, NULL, 5, 5),
	(273, 'Short range booster', 'Extends the reach of a device',           1, 2, 1, 1, NULL, NULL),
	(274, 'Projector emitter',   'Projects a lure signal at a distance',    4, 5, NULL, NULL, 10, 10);
INSERT INTO component (component_id, component_name, component_desc, power_generation_min, power_generation_max, power_generation_recharge) VALUES
	(275, 'Small recharger', 'An extra recharge cell',   5, 5, 1),
	(276, 'Power cell',      'A portable power supply', 10, 10, 2);

-- Hacking
INSERT INTO component (component_id, component_name, component_desc, active_power_use_min, active_power_use_max) VALUES
	(280, 'Hack interface',   'Plugs into doors and consoles', 5, 5),
	(281, 'Firewall module',  'Builds firewalls faster',       0, 0),
	(282, 'Scrambler module', 'Scrambles hostile code',        0, 0),
	(283, 'Decrypter module', 'Moves through systems faster',  0, 0),
	(284, 'Trojan module',    'Plants code that works later',  0, 0);

-- Sensors and cloaks
INSERT INTO component (component_id, component_name, component_desc, active_range_min, active_range_max, passive_range_min, passive_range_max, active_power_use_min, active_power_use_max) VALUES
	(290, 'Multiphasic sensor', 'Sees in several spectra at once', 3, 3, 2, 2, 10, 10),
	(291, 'Cloak base',         'Bends light around the wearer',   NULL, NULL, NULL, NULL, 5, 5);
INSERT INTO component (component_id, component_name, component_desc) VALUES
	(292, 'Optical sensor array',  'Tuned to visible light'),
	(293, 'Thermal sensor array',  'Tuned to heat'),
	(294, 'Sound sensor array',    'Tuned to vibration'),
	(295, 'Scent sensor array',    'Tuned to airborne chemicals'),
	(296, 'Radio sensor array',    'Tuned to radio emissions'),
	(297, 'Spectral sensor array', 'Tuned to what should not be there'),
	(301, 'Optical dampener',      'Hides the wearer from sight'),
	(302, 'Thermal dampener',      'Hides the wearer''s heat'),
	(303, 'Sound dampener',        'Muffles the wearer'),
	(304, 'Scent dampener',        'Masks the wearer''s smell'),
	(305, 'Radio dampener',        'Silences the wearer''s emissions'),
	(306, 'Spectral dampener',     'Hides the wearer from the unseen');

-- Stimulants
INSERT INTO component (component_id, component_name, component_desc) VALUES
	(311, 'Vigor booster',  'A dose that strengthens the body'),
	(312, 'Acuity booster', 'A dose that sharpens the senses'),
	(313, 'Wits booster',   'A dose that quickens the mind'),
	(314, 'Grit booster',   'A dose that steadies the nerves');

-- Furniture and markers
INSERT INTO component (component_id, component_name, component_desc, furniture_height, furniture_width, furniture_length, furniture_profile_short_name, storage_provided) VALUES
	(401, 'Door panel',      'A pressure door',                        2, 1, 1, 'DOOR',           NULL),
	(402, 'Console housing', 'A wall-mounted console',                 1, 1, 1, 'HALF_SIDE',      NULL),
	(404, 'Power regulator', 'Routes power around the ship',           1, 1, 1, 'HALF_SIDE',      NULL),
	(405, 'Crate',           'A sealed cargo crate',                   1, 1, 1, 'FULL',           4),
	(406, 'Terminal',        'A data terminal',                        1, 1, 1, 'HALF_SIDE',      NULL),
	(407, 'Bunk frame',      'A crew bunk',                            1, 2, 1, 'FULL',           NULL),
	(408, 'Table top',       'A small table',                          1, 1, 1, 'QUARTER_CENTRE', NULL),
	(409, 'Locker',          'A tall storage locker',                  2, 1, 1, 'HALF_SIDE',      2),
	(410, 'Lab bench',       'A laboratory work bench',                1, 2, 1, 'FULL',           NULL),
	(414, 'Sentinel turret', 'An automated defence turret',            1, 1, 1, 'FULL',           NULL),
	(415, 'Portal rift',     'A tear in space that things come through', 2, 1, 1, 'FULL',         NULL),
	(416, 'Totem idol',      'An object that holds creatures in thrall', 1, 1, 1, 'FULL',         NULL);
INSERT INTO component (component_id, component_name, component_desc, storage_provided) VALUES
	(403, 'Data core', 'Stores the ship''s records', 8);
INSERT INTO component (component_id, component_name, component_desc, is_corpse) VALUES
	(411, 'Corpse remains', 'What is left of a crew member', 1);
INSERT INTO component (component_id, component_name, component_desc) VALUES
	(412, 'Crew log chip', 'A personal log recorder');
INSERT INTO component (component_id, component_name, component_desc, is_start_marker) VALUES
	(413, 'Start marker beacon', 'Marks where something waits', 1);
INSERT INTO component (component_id, component_name, component_desc, is_trinket) VALUES
	(417, 'Keepsake', 'A personal belonging of no value to anyone else', 1);

-- Sentinel and sensor range
UPDATE component SET active_range_min = 5, active_range_max = 5, passive_range_min = 3, passive_range_max = 3 WHERE component_id = 414;

CREATE TABLE consumable (
	id      INTEGER PRIMARY KEY,
	name    TEXT NOT NULL,
	"desc"  TEXT NOT NULL
);
INSERT INTO consumable VALUES
	(1, 'Ammunition', 'Rounds for projectile weapons'),
	(2, 'Stim dose',  'A single dose of stimulant');

CREATE TABLE component_consumable_use (
	consumable_id           INTEGER NOT NULL REFERENCES consumable(id),
	component_id            INTEGER NOT NULL REFERENCES component(component_id),
	active_use_amount_min   INTEGER NOT NULL,
	active_use_amount_max   INTEGER NOT NULL,
	passive_use_amount_min  INTEGER NOT NULL,
	passive_use_amount_max  INTEGER NOT NULL,
	group_amount_min        INTEGER NOT NULL,
	group_amount_max        INTEGER NOT NULL,
	PRIMARY KEY (component_id, consumable_id)
);
INSERT INTO component_consumable_use VALUES
	(1, 211, 1, 1, 0, 0, 30, 30),
	(1, 212, 1, 1, 0, 0, 12, 12),
	(2, 311, 1, 1, 0, 0, 1, 1),
	(2, 312, 1, 1, 0, 0, 1, 1),
	(2, 313, 1, 1, 0, 0, 1, 1),
	(2, 314, 1, 1, 0, 0, 1, 1);

CREATE TABLE component_action_bonus (
	component_id      INTEGER NOT NULL REFERENCES component(component_id),
	action_name       TEXT NOT NULL REFERENCES action(name),
	action_min_bonus  INTEGER NOT NULL,
	action_max_bonus  INTEGER NOT NULL,
	PRIMARY KEY (component_id, action_name)
);
INSERT INTO component_action_bonus VALUES
	(211, 'ATTACK', 1, 2),
	(213, 'ATTACK', 1, 2),
	(215, 'ATTACK', 1, 2),                  -- a launcher is aimed by hand (the manual blast shot)
	(220, 'ATTACK', 1, 1),                  -- a mine is the active attack item that is placed
	(280, 'HACK', 2, 3),
	(290, 'PING', 2, 2),
	(290, 'DETECT', 1, 1),
	(291, 'HIDE', 2, 2),
	(250, 'PROTECT', 1, 1),
	(251, 'PROTECT', 2, 2),
	(107, 'DETECT', 1, 1);
-- A threat's natural weapons (claws, fangs, spines) are what it attacks with when one is its arm.
INSERT INTO component_action_bonus VALUES
	(102, 'ATTACK', 1, 2), (103, 'ATTACK', 1, 2), (108, 'ATTACK', 1, 2);

CREATE TABLE component_stimulant (
	component  INTEGER NOT NULL REFERENCES component(component_id),
	vawg       TEXT NOT NULL,               -- AgentTemplate.Attributes
	boost      INTEGER NOT NULL,
	PRIMARY KEY (component, vawg)
);
INSERT INTO component_stimulant VALUES
	(311, 'VIGOR', 1), (312, 'ACUITY', 1), (313, 'WITS', 1), (314, 'GRIT', 1);

CREATE TABLE component_offensive_effect (
	component_id        INTEGER NOT NULL REFERENCES component(component_id),
	damage_effect_name  TEXT NOT NULL REFERENCES damage_effect(name),
	offense_bonus_min   INTEGER NOT NULL,
	offense_bonus_max   INTEGER NOT NULL,
	PRIMARY KEY (component_id, damage_effect_name)
);
INSERT INTO component_offensive_effect VALUES
	(102, 'BASE', 1, 2), (103, 'BASE', 1, 1), (108, 'BASE', 2, 2),
	(211, 'BASE', 2, 3), (212, 'BASE', 1, 1), (213, 'BASE', 2, 2), (214, 'BASE', 1, 1),
	(215, 'BASE', 2, 2), (216, 'BASE', 1, 1), (217, 'BASE', 2, 2), (218, 'BASE', 1, 1),
	(219, 'BASE', 2, 2), (220, 'BASE', 1, 1), (220, 'HEAT', 1, 1),
	(221, 'BASE', 1, 2), (222, 'COLD', 1, 2), (223, 'HEAT', 1, 2), (224, 'CYBER', 1, 2),
	(225, 'NEURAL', 1, 2), (226, 'SHOCK', 1, 2), (227, 'CHEMICAL', 1, 2), (228, 'SONIC', 1, 2),
	(229, 'SPECTRAL', 1, 2),
	(414, 'BASE', 1, 1);

CREATE TABLE component_defensive_effect (
	component_id        INTEGER NOT NULL REFERENCES component(component_id),
	damage_effect_name  TEXT NOT NULL REFERENCES damage_effect(name),
	defense_bonus_min   INTEGER NOT NULL,
	defense_bonus_max   INTEGER NOT NULL,
	PRIMARY KEY (component_id, damage_effect_name)
);
INSERT INTO component_defensive_effect VALUES
	(101, 'BASE', 0, 0), (106, 'BASE', 0, 0),
	(105, 'HEAT', 2, 2), (105, 'COLD', 2, 2), (105, 'CHEMICAL', 1, 1),
	(250, 'BASE', 1, 1),
	(261, 'BASE', 2, 2), (262, 'COLD', 2, 2), (263, 'HEAT', 2, 2), (264, 'CYBER', 2, 2),
	(265, 'NEURAL', 2, 2), (266, 'SHOCK', 2, 2), (267, 'CHEMICAL', 2, 2), (268, 'SONIC', 2, 2),
	(269, 'SPECTRAL', 2, 2);

CREATE TABLE component_offensive_method (
	component_id       INTEGER NOT NULL REFERENCES component(component_id),
	method_name        TEXT NOT NULL REFERENCES damage_method(name),
	offense_bonus_min  INTEGER NOT NULL,
	offense_bonus_max  INTEGER NOT NULL,
	rate_of_fire_min   INTEGER NOT NULL,
	rate_of_fire_max   INTEGER NOT NULL,
	scatter_min        INTEGER NOT NULL,
	scatter_max        INTEGER NOT NULL,
	PRIMARY KEY (component_id, method_name)
);
INSERT INTO component_offensive_method VALUES
	(102, 'MELEE',     3, 4, 1, 1, 0, 0),
	(103, 'MELEE',     2, 3, 1, 1, 0, 0),
	(108, 'MELEE',     5, 6, 1, 1, 0, 0),
	(211, 'BALLISTIC', 3, 4, 2, 3, 1, 1),
	(212, 'BALLISTIC', 2, 2, 1, 1, 1, 1),
	(213, 'BEAM',      3, 4, 1, 1, 0, 0),
	(214, 'BEAM',      2, 2, 1, 1, 0, 0),
	(215, 'BLAST',     4, 5, 1, 1, 1, 1),
	(216, 'BLAST',     2, 3, 1, 1, 1, 1),
	(217, 'MELEE',     4, 5, 1, 1, 0, 0),
	(218, 'MELEE',     2, 2, 1, 1, 0, 0),
	(219, 'BALLISTIC', 3, 3, 1, 1, 3, 3),
	(220, 'BLAST',     3, 3, 1, 1, 1, 1),
	(231, 'BALLISTIC', 1, 1, 0, 0, 0, 0),
	(232, 'BEAM',      1, 1, 0, 0, 0, 0),
	(233, 'BLAST',     1, 1, 0, 0, 0, 0),
	(234, 'MELEE',     1, 1, 0, 0, 0, 0),
	(414, 'BALLISTIC', 2, 3, 1, 1, 1, 1);

CREATE TABLE component_defensive_method (
	component_id       INTEGER NOT NULL REFERENCES component(component_id),
	method_name        TEXT NOT NULL REFERENCES damage_method(name),
	defense_bonus_min  INTEGER NOT NULL,
	defense_bonus_max  INTEGER NOT NULL,
	PRIMARY KEY (component_id, method_name)
);
INSERT INTO component_defensive_method VALUES
	(104, 'BALLISTIC', 2, 2), (104, 'BLAST', 1, 1), (104, 'BEAM', 1, 1), (104, 'MELEE', 2, 2),
	(201, 'BALLISTIC', 1, 1), (201, 'MELEE', 1, 1),
	(250, 'BALLISTIC', 1, 1), (250, 'BEAM', 1, 1),
	(251, 'BLAST', 1, 1), (251, 'MELEE', 1, 1),
	(252, 'BALLISTIC', 2, 2), (253, 'BLAST', 2, 2), (254, 'BEAM', 2, 2), (255, 'MELEE', 2, 2);

CREATE TABLE component_detection (
	component_id         INTEGER NOT NULL REFERENCES component(component_id),
	detection_name       TEXT NOT NULL REFERENCES detection_type(name),
	detection_bonus_min  INTEGER NOT NULL,
	detection_bonus_max  INTEGER NOT NULL,
	PRIMARY KEY (component_id, detection_name)
);
INSERT INTO component_detection VALUES
	(107, 'OPTICAL', 3, 3), (107, 'SCENT', 2, 2),
	(290, 'OPTICAL', 2, 2), (290, 'THERMAL', 2, 2), (290, 'SOUND', 2, 2),
	(292, 'OPTICAL', 5, 5), (293, 'THERMAL', 5, 5), (294, 'SOUND', 5, 5),
	(295, 'SCENT', 5, 5),   (296, 'RADIO', 5, 5),   (297, 'SPECTRAL', 5, 5),
	(414, 'OPTICAL', 2, 2),
	(109, 'OPTICAL', 4, 4), (109, 'SOUND', 3, 3), (109, 'SCENT', 3, 3);   -- every head sees, hears and smells

CREATE TABLE component_stealth (
	component_id       INTEGER NOT NULL REFERENCES component(component_id),
	stealth_name       TEXT NOT NULL REFERENCES detection_type(name),
	stealth_bonus_min  INTEGER NOT NULL,      -- negative hides
	stealth_bonus_max  INTEGER NOT NULL,
	PRIMARY KEY (component_id, stealth_name)
);
INSERT INTO component_stealth VALUES
	(106, 'OPTICAL', -3, -3), (106, 'THERMAL', -1, -1),
	(291, 'OPTICAL', -1, -1), (291, 'THERMAL', -1, -1),
	(301, 'OPTICAL', -3, -3), (302, 'THERMAL', -3, -3), (303, 'SOUND', -3, -3),
	(304, 'SCENT', -3, -3),   (305, 'RADIO', -3, -3),   (306, 'SPECTRAL', -3, -3),
	-- positive values give the wearer away: bare tissue, and a powered suit (which covers the body's own)
	(101, 'OPTICAL', 2, 2), (101, 'THERMAL', 2, 2), (101, 'SOUND', 1, 1), (101, 'SCENT', 2, 2),
	(201, 'OPTICAL', 5, 5), (201, 'THERMAL', 5, 5), (201, 'SOUND', 4, 4), (201, 'RADIO', 3, 3);

-- One row gives both the slots a component needs and the slots it provides. Every row counts as a
-- provided entry even when it provides 0, so the one-mount "Base suit" below has exactly one row.
CREATE TABLE component_slot (
	component_id        INTEGER NOT NULL REFERENCES component(component_id),
	slot_name           TEXT NOT NULL REFERENCES slot_type(name),
	min_slots_required  INTEGER NOT NULL,
	max_slots_required  INTEGER NOT NULL,
	min_slots_provided  INTEGER NOT NULL,
	max_slots_provided  INTEGER NOT NULL,
	PRIMARY KEY (component_id, slot_name)
);
INSERT INTO component_slot VALUES
	(202, 'WEAPONS', 0, 0, 1, 1), (203, 'DEFENSE', 0, 0, 1, 1),
	(204, 'SENSORS', 0, 0, 1, 1), (205, 'TECH', 0, 0, 1, 1),
	(211, 'WEAPONS', 2, 2, 0, 0), (212, 'WEAPONS', 1, 1, 0, 0), (213, 'WEAPONS', 2, 2, 0, 0),
	(214, 'WEAPONS', 1, 1, 0, 0), (215, 'WEAPONS', 2, 2, 0, 0), (216, 'WEAPONS', 1, 1, 0, 0),
	(217, 'WEAPONS', 1, 1, 0, 0), (218, 'WEAPONS', 1, 1, 0, 0), (219, 'WEAPONS', 2, 2, 0, 0),
	(220, 'WEAPONS', 1, 1, 0, 0),
	(221, 'WEAPONS', 1, 1, 0, 0), (222, 'WEAPONS', 1, 1, 0, 0), (223, 'WEAPONS', 1, 1, 0, 0),
	(224, 'WEAPONS', 1, 1, 0, 0), (225, 'WEAPONS', 1, 1, 0, 0), (226, 'WEAPONS', 1, 1, 0, 0),
	(227, 'WEAPONS', 1, 1, 0, 0), (228, 'WEAPONS', 1, 1, 0, 0), (229, 'WEAPONS', 1, 1, 0, 0),
	(231, 'WEAPONS', 1, 1, 0, 0), (232, 'WEAPONS', 1, 1, 0, 0), (233, 'WEAPONS', 1, 1, 0, 0),
	(234, 'WEAPONS', 1, 1, 0, 0),
	(250, 'DEFENSE', 1, 1, 0, 0), (251, 'DEFENSE', 1, 1, 0, 0),
	(252, 'DEFENSE', 1, 1, 0, 0), (253, 'DEFENSE', 1, 1, 0, 0), (254, 'DEFENSE', 1, 1, 0, 0),
	(255, 'DEFENSE', 1, 1, 0, 0),
	(261, 'DEFENSE', 1, 1, 0, 0), (262, 'DEFENSE', 1, 1, 0, 0), (263, 'DEFENSE', 1, 1, 0, 0),
	(264, 'DEFENSE', 1, 1, 0, 0), (265, 'DEFENSE', 1, 1, 0, 0), (266, 'DEFENSE', 1, 1, 0, 0),
	(267, 'DEFENSE', 1, 1, 0, 0), (268, 'DEFENSE', 1, 1, 0, 0), (269, 'DEFENSE', 1, 1, 0, 0),
	(270, 'TECH', 1, 1, 0, 0), (271, 'TECH', 1, 1, 0, 0), (272, 'TECH', 1, 1, 0, 0),
	(274, 'TECH', 1, 1, 0, 0), (275, 'TECH', 1, 1, 0, 0), (276, 'TECH', 1, 1, 0, 0),
	(280, 'TECH', 1, 1, 0, 0), (281, 'TECH', 1, 1, 0, 0), (282, 'TECH', 1, 1, 0, 0),
	(283, 'TECH', 1, 1, 0, 0), (284, 'TECH', 1, 1, 0, 0),
	(290, 'SENSORS', 1, 1, 0, 0), (291, 'SENSORS', 1, 1, 0, 0),
	(292, 'SENSORS', 1, 1, 0, 0), (293, 'SENSORS', 1, 1, 0, 0), (294, 'SENSORS', 1, 1, 0, 0),
	(295, 'SENSORS', 1, 1, 0, 0), (296, 'SENSORS', 1, 1, 0, 0), (297, 'SENSORS', 1, 1, 0, 0),
	(301, 'SENSORS', 1, 1, 0, 0), (302, 'SENSORS', 1, 1, 0, 0), (303, 'SENSORS', 1, 1, 0, 0),
	(304, 'SENSORS', 1, 1, 0, 0), (305, 'SENSORS', 1, 1, 0, 0), (306, 'SENSORS', 1, 1, 0, 0);

-- Actions that can be performed on a component, with their difficulty
CREATE TABLE component_manipulation (
	component_id       INTEGER NOT NULL REFERENCES component(component_id),
	action_short_name  TEXT NOT NULL REFERENCES action(name),
	challenge          INTEGER NOT NULL,
	PRIMARY KEY (component_id, action_short_name)
);
INSERT INTO component_manipulation VALUES
	(401, 'HACK', 3),
	(402, 'INVESTIGATE', 1),
	(403, 'DOWNLOAD', 2),
	(404, 'HACK', 2),
	(405, 'INVESTIGATE', 1),
	(406, 'HACK', 2),
	(409, 'INVESTIGATE', 1),
	(410, 'DOWNLOAD', 3),
	(411, 'INVESTIGATE', 1),
	(412, 'DOWNLOAD', 1),
	(414, 'HACK', 3);

CREATE TABLE component_hack_state (
	component   INTEGER NOT NULL REFERENCES component(component_id),
	short_name  TEXT NOT NULL,              -- HackableStates
	"default"   INTEGER NOT NULL,           -- 1 = the state the component starts in
	PRIMARY KEY (component, short_name)
);
INSERT INTO component_hack_state VALUES
	(401, 'OPEN', 0), (401, 'CLOSED', 1),
	(404, 'BOOST_POWER', 1), (404, 'REDUCE_POWER', 0),
	(414, 'NOT_FRIENDLY', 1), (414, 'FRIENDLY', 0);

CREATE TABLE component_hacking_bonus (
	component          INTEGER PRIMARY KEY REFERENCES component(component_id),
	scramble_effect    INTEGER NOT NULL,
	travel_speed       INTEGER NOT NULL,
	firewall_strength  INTEGER NOT NULL,
	trojan_strength    INTEGER NOT NULL
);
INSERT INTO component_hacking_bonus VALUES
	(280, 1, 1, 1, 0),
	(281, 0, 0, 2, 0),
	(282, 2, 0, 0, 0),
	(283, 0, 2, 0, 0),
	(284, 0, 0, 0, 2);

CREATE TABLE component_lure (
	component   INTEGER PRIMARY KEY REFERENCES component(component_id),
	lure_power  INTEGER NOT NULL
);
INSERT INTO component_lure VALUES (272, 3), (274, 2);

CREATE TABLE component_trap (
	component  INTEGER PRIMARY KEY REFERENCES component(component_id),
	timer      INTEGER NOT NULL
);
INSERT INTO component_trap VALUES (240, 3);

CREATE TABLE component_repulsion (
	component      INTEGER PRIMARY KEY REFERENCES component(component_id),
	repulse_power  INTEGER NOT NULL
);
INSERT INTO component_repulsion VALUES (270, 2), (271, 3);

CREATE TABLE component_controller (
	component  INTEGER PRIMARY KEY REFERENCES component(component_id),
	power      INTEGER NOT NULL
);
INSERT INTO component_controller VALUES (416, 3);

CREATE TABLE component_spawner (
	component  INTEGER PRIMARY KEY REFERENCES component(component_id),
	power      INTEGER NOT NULL
);
INSERT INTO component_spawner VALUES (415, 3);

CREATE VIEW vwTemplateComponentsCommonProperties AS
	SELECT component_id, component_name, component_desc, package_id,
	       storage_needed, storage_provided, mag_storage_provided,
	       active_range_min, active_range_max, passive_range_min, passive_range_max,
	       active_power_use_min, active_power_use_max, passive_power_use_min, passive_power_use_max,
	       power_generation_min, power_generation_max, power_generation_recharge,
	       furniture_height, furniture_width, furniture_length,
	       is_corpse, is_trinket, is_start_marker, furniture_profile_short_name
	FROM component ORDER BY component_id;
CREATE VIEW vwTemplateConsumables AS SELECT id, name, "desc" FROM consumable ORDER BY id;
CREATE VIEW vwTemplateComponentsConsumableUse AS
	SELECT consumable_id, component_id, active_use_amount_min, active_use_amount_max,
	       passive_use_amount_min, passive_use_amount_max, group_amount_min, group_amount_max
	FROM component_consumable_use;
CREATE VIEW vwTemplateComponentsActionBonuses AS
	SELECT component_id, action_name, action_min_bonus, action_max_bonus FROM component_action_bonus;
CREATE VIEW vwTemplateComponentsStimulantBonuses AS
	SELECT component, vawg, boost FROM component_stimulant;
CREATE VIEW vwTemplateComponentsOffensiveDamageEffects AS
	SELECT component_id, damage_effect_name, offense_bonus_min, offense_bonus_max FROM component_offensive_effect;
CREATE VIEW vwTemplateComponentsDefensiveDamageEffects AS
	SELECT component_id, damage_effect_name, defense_bonus_min, defense_bonus_max FROM component_defensive_effect;
CREATE VIEW vwTemplateComponentsOffensiveDamageMethods AS
	SELECT component_id, method_name, offense_bonus_min, offense_bonus_max,
	       rate_of_fire_min, rate_of_fire_max, scatter_min, scatter_max
	FROM component_offensive_method;
CREATE VIEW vwTemplateComponentsDefensiveDamageMethods AS
	SELECT component_id, method_name, defense_bonus_min, defense_bonus_max FROM component_defensive_method;
CREATE VIEW vwTemplateComponentsDetectionBonuses AS
	SELECT component_id, detection_name, detection_bonus_min, detection_bonus_max FROM component_detection;
CREATE VIEW vwTemplateComponentsStealthBonuses AS
	SELECT component_id, stealth_name, stealth_bonus_min, stealth_bonus_max FROM component_stealth;
CREATE VIEW vwTemplateComponentsSlotsRequired AS
	SELECT component_id, slot_name, min_slots_required, max_slots_required, min_slots_provided, max_slots_provided
	FROM component_slot;
CREATE VIEW vwTemplateComponentsManipulations AS
	SELECT component_id, action_short_name, challenge FROM component_manipulation;
CREATE VIEW vwTemplateComponentsHackStates AS
	SELECT component, short_name, "default" FROM component_hack_state ORDER BY component, short_name;
CREATE VIEW vwTemplateComponentsHackingBonuses AS
	SELECT component, scramble_effect, travel_speed, firewall_strength, trojan_strength FROM component_hacking_bonus;
CREATE VIEW vwTemplateComponentsLureBonuses AS SELECT component, lure_power FROM component_lure;
CREATE VIEW vwTemplateComponentsTrapBonuses AS SELECT component, timer FROM component_trap;
CREATE VIEW vwTemplateComponentsRepulsion   AS SELECT component, repulse_power FROM component_repulsion;
CREATE VIEW vwTemplateComponentsController  AS SELECT component, power FROM component_controller;
CREATE VIEW vwTemplateComponentsSpawner     AS SELECT component, power FROM component_spawner;


-- =================================================================================================
-- 7. ARTIFACTS
-- An artifact exists only if it has at least one component. A component listed twice is fitted
-- twice (the suits carry several mounts).
-- Names the code looks for: "Small scatter gun", "Long scatter gun", "Base shield", "Base field",
-- "Base repulsor", "Base projector", "Small power recharger", "Standard suit", "Base hack tool",
-- "Base passive sensor", "Base active sensor", "Base cloak", a side arm whose name contains "knife",
-- and a bridge computer whose name contains "bridge". "Base suit" is the one-mount suit the
-- market builds its suits from; "Skin" and "Camoflaged skin" are excluded from armoured skins.
-- =================================================================================================

CREATE TABLE artifact (
	artifact_id           INTEGER PRIMARY KEY,
	artifact_name         TEXT NOT NULL UNIQUE,
	artifact_plural_name  TEXT NOT NULL,
	artifact_desc         TEXT NOT NULL
);
INSERT INTO artifact VALUES
	-- body parts
	(501, 'Torso',             'Torsos',             'A body'),
	(502, 'Head',              'Heads',              'A head'),
	(503, 'Arm',               'Arms',               'An arm'),
	(504, 'Hand',              'Hands',              'A hand'),
	(505, 'Leg',               'Legs',               'A leg'),
	(506, 'Foot',              'Feet',               'A foot'),
	(507, 'Skin',              'Skins',              'Bare skin'),
	(508, 'Armoured carapace', 'Armoured carapaces', 'A shell of overlapping plates'),
	(509, 'Resistant hide',    'Resistant hides',    'A hide that shrugs off heat, cold and acid'),
	(510, 'Camoflaged skin',   'Camoflaged skins',   'Skin that blends into its surroundings'),
	(511, 'Claw',              'Claws',              'A limb ending in hooked talons'),
	(512, 'Fanged maw',        'Fanged maws',        'A mouth full of long teeth'),
	(513, 'Sensory node',      'Sensory nodes',      'A growth that sees and smells'),
	(514, 'Spiked limb',       'Spiked limbs',       'A limb studded with bone spines'),
	(515, 'Eye',               'Eyes',               'An eye'),
	(516, 'Ear',               'Ears',               'An ear'),
	(517, 'Nose',              'Noses',              'A nose'),
	(518, 'Wing',              'Wings',              'A wing'),
	-- equipment
	(601, 'Standard suit',         'Standard suits',         'A general purpose pressure suit with mounts for every kind of equipment'),
	(602, 'Base suit',             'Base suits',             'A bare pressure suit with a single weapon mount'),
	(603, 'Light rifle',           'Light rifles',           'A reliable projectile rifle'),
	(604, 'Light pistol',          'Light pistols',          'A projectile side arm'),
	(605, 'Light beam',            'Light beams',            'A cutting beam'),
	(606, 'Beam pistol',           'Beam pistols',           'A handheld cutting beam'),
	(607, 'Light launcher',        'Light launchers',        'Fires explosive shells'),
	(608, 'Grenade',               'Grenades',               'A thrown explosive'),
	(609, 'Small axe',             'Small axes',             'A boarding axe'),
	(610, 'Combat knife',          'Combat knives',          'A fighting knife'),
	(611, 'Small scatter gun',     'Small scatter guns',     'A short scatter gun'),
	(612, 'Long scatter gun',      'Long scatter guns',      'A long-barrelled scatter gun'),
	(613, 'Vigor stim',            'Vigor stims',            'A stimulant that strengthens the body'),
	(614, 'Acuity stim',           'Acuity stims',           'A stimulant that sharpens the senses'),
	(615, 'Wits stim',             'Wits stims',             'A stimulant that quickens the mind'),
	(616, 'Grit stim',             'Grit stims',             'A stimulant that steadies the nerves'),
	(617, 'Base shield',           'Base shields',           'A personal energy shield'),
	(618, 'Base field',            'Base fields',            'Throws a protective field around others'),
	(619, 'Base repulsor',         'Base repulsors',         'Pushes threats away'),
	(620, 'Base projector',        'Base projectors',        'Projects a lure that draws threats'),
	(621, 'Base passive sensor',   'Base passive sensors',   'Watches the surroundings'),
	(622, 'Base active sensor',    'Base active sensors',    'Pings the surroundings'),
	(623, 'Base cloak',            'Base cloaks',            'Hides the wearer'),
	(624, 'Base hack tool',        'Base hack tools',        'Opens doors and consoles'),
	(625, 'Small power recharger', 'Small power rechargers', 'An extra power supply'),
	(626, 'Proximity mine',        'Proximity mines',        'An incendiary mine'),
	-- furniture and markers
	(701, 'Door',              'Doors',              'A pressure door'),
	(702, 'Bridge computer',   'Bridge computers',   'The ship''s main computer, which holds the ship''s log'),
	(703, 'Power controller',  'Power controllers',  'Routes power to this part of the ship'),
	(704, 'Console',           'Consoles',           'A wall console on the ship''s network'),
	(705, 'Locker',            'Lockers',            'A storage locker'),
	(706, 'Bunk',              'Bunks',              'A crew bunk'),
	(707, 'Table',             'Tables',             'A table'),
	(708, 'Storage crate',     'Storage crates',     'A sealed crate'),
	(709, 'Lab bench',         'Lab benches',        'A laboratory bench with data storage'),
	(710, 'Sentinel',          'Sentinels',          'An automated defence turret'),
	(711, 'Portal',            'Portals',            'A rift that things come through'),
	(712, 'Totem',             'Totems',             'An idol that holds creatures in thrall'),
	(713, 'Corpse',            'Corpses',            'The body of a crew member'),
	(714, 'Start marker',      'Start markers',      'Marks where something waits'),
	(715, 'Crew log recorder', 'Crew log recorders', 'A crew member''s personal log'),
	(716, 'Keepsake',          'Keepsakes',          'A personal belonging');

CREATE TABLE artifact_component (
	artifact_id   INTEGER NOT NULL REFERENCES artifact(artifact_id),
	component_id  INTEGER NOT NULL REFERENCES component(component_id),
	seq           INTEGER NOT NULL,         -- fitting order; the same component may appear again
	PRIMARY KEY (artifact_id, seq)
);
INSERT INTO artifact_component VALUES
	(501, 101, 1), (502, 101, 1), (503, 101, 1), (504, 101, 1), (505, 101, 1), (506, 101, 1),
	(507, 101, 1), (508, 104, 1), (509, 105, 1), (510, 106, 1), (511, 102, 1), (512, 103, 1),
	(513, 107, 1), (514, 108, 1), (515, 101, 1), (516, 101, 1), (517, 101, 1), (518, 101, 1),
	(502, 109, 2), (512, 109, 2),
	(601, 201, 1), (601, 202, 2), (601, 202, 3), (601, 202, 4), (601, 203, 5), (601, 203, 6),
	(601, 204, 7), (601, 204, 8), (601, 205, 9), (601, 205, 10),
	(602, 201, 1), (602, 202, 2),
	(603, 211, 1), (604, 212, 1), (605, 213, 1), (606, 214, 1), (607, 215, 1), (608, 216, 1),
	(609, 217, 1), (610, 218, 1), (611, 219, 1), (612, 219, 1), (612, 231, 2),
	(613, 311, 1), (614, 312, 1), (615, 313, 1), (616, 314, 1),
	(617, 250, 1), (618, 251, 1), (619, 271, 1), (620, 274, 1), (621, 290, 1),
	(622, 290, 1), (622, 273, 2), (623, 291, 1), (624, 280, 1), (625, 276, 1),
	(626, 220, 1), (626, 240, 2),
	(701, 401, 1), (702, 402, 1), (702, 403, 2), (703, 404, 1), (704, 406, 1), (705, 409, 1),
	(706, 407, 1), (707, 408, 1), (708, 405, 1), (709, 410, 1), (710, 414, 1), (711, 415, 1),
	(712, 416, 1), (713, 411, 1), (714, 413, 1), (715, 412, 1), (716, 417, 1);

-- Body-part artifacts; the view lists every part with every composition, so any body plan can
-- be built from them.
CREATE TABLE artifact_body_part (
	artifact_id  INTEGER PRIMARY KEY REFERENCES artifact(artifact_id),
	body_part    INTEGER NOT NULL REFERENCES body_part_category(id)
);
INSERT INTO artifact_body_part VALUES
	(501, 1), (502, 6), (503, 2), (504, 4), (505, 3), (506, 5), (507, 10), (508, 10), (509, 10),
	(510, 10), (511, 2), (512, 6), (513, 12), (514, 2), (515, 7), (516, 8), (517, 11), (518, 9);

CREATE TABLE artifact_equip_type (
	artifact          INTEGER NOT NULL REFERENCES artifact(artifact_id),
	equip_short_name  TEXT NOT NULL,        -- ArtifactTemplateManager.EquipTypes
	PRIMARY KEY (artifact, equip_short_name)
);
INSERT INTO artifact_equip_type VALUES
	(511, 'PRIMARY'), (512, 'PRIMARY'), (514, 'PRIMARY'),   -- natural weapons an enemy fights with
	(601, 'SUIT'), (602, 'SUIT'),
	(603, 'PRIMARY'), (604, 'SIDE_ARM'), (605, 'PRIMARY'), (606, 'SIDE_ARM'), (607, 'PRIMARY'),
	(608, 'SIDE_ARM'), (609, 'PRIMARY'), (610, 'SIDE_ARM'), (611, 'PRIMARY'), (612, 'PRIMARY'),
	(613, 'STIM'), (614, 'STIM'), (615, 'STIM'), (616, 'STIM'),
	-- the active devices (field, repulsor, projector, active sensor, hack tool) are used from the primary slot
	(617, 'PASSIVE'), (618, 'PRIMARY'), (619, 'PRIMARY'), (620, 'PRIMARY'), (621, 'PASSIVE'),
	(622, 'PRIMARY'), (623, 'PASSIVE'), (624, 'PRIMARY'), (625, 'PASSIVE'),
	(626, 'PRIMARY');

CREATE TABLE artifact_equipment_label (
	artifact  INTEGER PRIMARY KEY REFERENCES artifact(artifact_id),
	label     TEXT NOT NULL                 -- EquipmentLabels
);
INSERT INTO artifact_equipment_label VALUES
	(601, 'WPN_SUIT'), (602, 'WPN_SUIT'),
	(603, 'SMALL_RIFLE'), (604, 'PISTOL'), (605, 'SMALL_BEAM'), (606, 'PISTOL'), (607, 'SMALL_BLASTER'),
	(608, 'SMALL_BLASTER'), (609, 'AXE'), (610, 'KNIFE'), (611, 'SCATTER'), (612, 'SCATTER'),
	(613, 'STIM'), (614, 'STIM'), (615, 'STIM'), (616, 'STIM'),
	(617, 'PASSIVE_SHIELD'), (618, 'ACTIVE_SHIELD'), (619, 'ACTIVE_SHIELD'), (620, 'ACTIVE_SENSOR'),
	(621, 'PASSIVE_SENSOR'), (622, 'ACTIVE_SENSOR'), (623, 'PASSIVE_SENSOR'), (624, 'HACK_TOOL'),
	(625, 'POWER_GENERATOR'), (626, 'TRAP');

-- Zones of a room floor plan; the symbols are the alphabet of vwPlacesLayouts.pattern.
CREATE TABLE partition_zone (
	id      INTEGER PRIMARY KEY,
	name    TEXT NOT NULL UNIQUE,           -- PlacesTemplateManager.PartitionZones
	"desc"  TEXT NOT NULL,
	symbol  TEXT NOT NULL UNIQUE CHECK (length(symbol) = 1)
);
INSERT INTO partition_zone VALUES
	(1, 'VACANT',  'Open floor',                         '.'),
	(2, 'WALL',    'Floor against a wall',               '#'),
	(3, 'GENERAL', 'Floor for free-standing furniture',  'g'),
	(4, 'SPECIAL', 'Floor for a large central piece',    's'),
	(5, 'NONE',    'Unusable floor',                     'x');

-- Zones a furniture piece may stand in
CREATE TABLE artifact_zone (
	artifact_id      INTEGER NOT NULL REFERENCES artifact(artifact_id),
	zone_short_name  TEXT NOT NULL REFERENCES partition_zone(name),
	PRIMARY KEY (artifact_id, zone_short_name)
);
INSERT INTO artifact_zone VALUES
	(702, 'WALL'),
	(703, 'WALL'), (703, 'GENERAL'),
	(704, 'WALL'),
	(705, 'WALL'),
	(706, 'GENERAL'),
	(707, 'GENERAL'),
	(708, 'GENERAL'), (708, 'SPECIAL'),
	(709, 'GENERAL'),
	(710, 'GENERAL'),
	(711, 'GENERAL'), (711, 'SPECIAL'),
	(712, 'GENERAL'), (712, 'SPECIAL');

CREATE VIEW vwTemplateArtifactsAndComponents AS
	SELECT ac.component_id AS component_id, a.artifact_id AS artifact_id, a.artifact_name AS artifact_name,
	       a.artifact_plural_name AS artifact_plural_name, a.artifact_desc AS artifact_desc,
	       c.package_id AS component_package_id
	FROM artifact a
	JOIN artifact_component ac ON ac.artifact_id = a.artifact_id
	JOIN component c ON c.component_id = ac.component_id
	ORDER BY a.artifact_id, ac.seq;
CREATE VIEW vwTemplateArtifactsBodyParts AS
	SELECT bp.artifact_id AS id, bp.body_part AS body_part, c.id AS composition
	FROM artifact_body_part bp CROSS JOIN body_composition_category c
	ORDER BY bp.artifact_id, c.id;
CREATE VIEW vwTemplateArtifactEquipTypes      AS SELECT artifact, equip_short_name FROM artifact_equip_type;
CREATE VIEW vwTemplateArtifactEquipmentLabels AS SELECT artifact, label FROM artifact_equipment_label;
CREATE VIEW vwPlacesLayoutZones               AS SELECT id, name, "desc", symbol FROM partition_zone ORDER BY id;
CREATE VIEW vwTemplateArtifactsZones          AS SELECT artifact_id, zone_short_name FROM artifact_zone;


-- =================================================================================================
-- 8. BACKSTORY (character generation)
-- Phases are found by age (min_age <= age < max_age); ending a phase adds its years. The phase
-- names are compared by the character generation screen. Birth and childhood can end without a
-- trainer; the later phases need one, so every later phase offers trainers. Costs come out of the
-- 30 creation points.
-- =================================================================================================

CREATE TABLE phase (
	id       INTEGER PRIMARY KEY,
	name     TEXT NOT NULL UNIQUE,
	"desc"   TEXT NOT NULL,
	cost     INTEGER NOT NULL,
	min_age  INTEGER NOT NULL,
	max_age  INTEGER NOT NULL,
	years    INTEGER NOT NULL
);
INSERT INTO phase VALUES
	(1, 'birth',           'Where and what you were born as',          0,  0,   5,  5),
	(2, 'childhood',       'How you were raised',                      0,  5,  15, 10),
	(3, 'young adulthood', 'Your first training',                      0, 15,  20,  5),
	(4, 'early career',    'The work that made you',                   0, 20,  30, 10),
	(5, 'late career',     'The work that hardened you',               0, 30,  45, 15),
	(6, 'wisdom',          'What you became known for',                0, 45, 120, 20);

CREATE TABLE trainer (
	trainer_id    INTEGER PRIMARY KEY,
	trainer_name  TEXT NOT NULL,
	trainer_desc  TEXT NOT NULL,
	cost          INTEGER NOT NULL,
	package_id    INTEGER NOT NULL DEFAULT 1 REFERENCES package(id)
);
INSERT INTO trainer (trainer_id, trainer_name, trainer_desc, cost) VALUES
	(1, 'Marine Corps',        'Boarding actions and ship defence',              2),
	(2, 'Salvage Guild',       'Stripping wrecks for anything of value',         2),
	(3, 'Signals School',      'Intercepting and breaking enemy codes',          2),
	(4, 'Scout Service',       'Going first and coming back unseen',             2),
	(5, 'Medical College',     'Keeping crews alive and together',               2),
	(6, 'Security Directorate','Guarding people and places',                     2),
	(7, 'Research Institute',  'Making sense of the unknown',                    2),
	(8, 'Deep Space Pilots',   'Long voyages with small crews',                  2);

-- Every trainer can be taken in every phase from young adulthood on.
CREATE TABLE phase_trainer (
	trainer_id  INTEGER NOT NULL REFERENCES trainer(trainer_id),
	phase_id    INTEGER NOT NULL REFERENCES phase(id),
	PRIMARY KEY (trainer_id, phase_id)
);
INSERT INTO phase_trainer SELECT t.trainer_id, p.id FROM trainer t CROSS JOIN phase p WHERE p.id >= 3;

CREATE TABLE skill (
	skill_id    INTEGER PRIMARY KEY,
	skill_name  TEXT NOT NULL UNIQUE,       -- Skills (the name is parsed as the member)
	skill_desc  TEXT NOT NULL,
	boost_desc  TEXT NOT NULL,
	lower_desc  TEXT NOT NULL
);
INSERT INTO skill VALUES
	(1, 'Investigation', 'Finding out what happened',        'More thorough searches',       'Misses details'),
	(2, 'Combat',        'Fighting at range and up close',   'Hits harder and more often',   'Fights poorly'),
	(3, 'Protection',    'Keeping self and others safe',     'Better shields and fields',    'Leaves openings'),
	(4, 'Detection',     'Noticing threats',                 'Spots threats sooner',         'Slow to notice'),
	(5, 'Intuition',     'Sensing what cannot be seen',      'Senses hidden things',         'Trusts the wrong instincts'),
	(6, 'Stealth',       'Moving unnoticed',                 'Harder to detect',             'Easily noticed'),
	(7, 'Hacking',       'Breaking into systems',            'Faster and safer hacks',       'Trips alarms'),
	(8, 'Cohesion',      'Holding a crew together',          'Steadies the crew',            'Unsettles the crew');

CREATE TABLE skill_attribute (
	skill_id         INTEGER NOT NULL REFERENCES skill(skill_id),
	attribute_name   TEXT NOT NULL,         -- AgentTemplate.Attributes
	attribute_bonus  INTEGER NOT NULL,
	PRIMARY KEY (skill_id, attribute_name)
);
INSERT INTO skill_attribute VALUES
	(1, 'WITS', 2),   (1, 'ACUITY', 1),
	(2, 'VIGOR', 2),  (2, 'ACUITY', 1),
	(3, 'GRIT', 2),   (3, 'VIGOR', 1),
	(4, 'ACUITY', 2), (4, 'WITS', 1),
	(5, 'WITS', 1),   (5, 'GRIT', 1),   (5, 'ACUITY', 1),
	(6, 'ACUITY', 1), (6, 'WITS', 1),
	(7, 'WITS', 2),
	(8, 'GRIT', 2),   (8, 'WITS', 1);

CREATE TABLE trainer_skill (
	trainer_id  INTEGER NOT NULL REFERENCES trainer(trainer_id),
	skill_id    INTEGER NOT NULL REFERENCES skill(skill_id),
	bonus       INTEGER NOT NULL,
	PRIMARY KEY (trainer_id, skill_id)
);
INSERT INTO trainer_skill VALUES
	(1, 2, 20), (1, 3, 10),
	(2, 1, 20), (2, 4, 10),
	(3, 7, 20), (3, 4, 10),
	(4, 6, 20), (4, 5, 10),
	(5, 8, 20), (5, 1, 10),
	(6, 3, 20), (6, 8, 10),
	(7, 5, 20), (7, 7, 10),
	(8, 8, 10), (8, 6, 10), (8, 4, 10);

CREATE TABLE skill_action (
	skill_id     INTEGER NOT NULL REFERENCES skill(skill_id),
	action_name  TEXT NOT NULL REFERENCES action(name),
	PRIMARY KEY (skill_id, action_name)
);
INSERT INTO skill_action VALUES
	(1, 'INVESTIGATE'), (1, 'RESEARCH'), (1, 'DOWNLOAD'),
	(2, 'ATTACK'), (2, 'COUNTERATTACK'),
	(3, 'PROTECT'), (3, 'DODGE'),
	(4, 'DETECT'), (4, 'PING'),
	(5, 'DETECT'), (5, 'RESEARCH'),
	(6, 'HIDE'), (6, 'MOVE'),
	(7, 'HACK'), (7, 'DOWNLOAD'),
	(8, 'PROTECT');

-- The suit attachment a Deadnaut with this as their best skill is equipped for
CREATE TABLE skill_suit_attachment (
	skill            INTEGER NOT NULL REFERENCES skill(skill_id),
	attachment_name  TEXT NOT NULL REFERENCES slot_type(name),
	weight           INTEGER NOT NULL,
	PRIMARY KEY (skill, attachment_name)
);
INSERT INTO skill_suit_attachment VALUES
	(1, 'SENSORS', 60), (1, 'TECH', 40),
	(2, 'WEAPONS', 100),
	(3, 'DEFENSE', 100),
	(4, 'SENSORS', 100),
	(5, 'SENSORS', 50), (5, 'DEFENSE', 50),
	(6, 'SENSORS', 50), (6, 'TECH', 50),
	(7, 'TECH', 100),
	(8, 'DEFENSE', 60), (8, 'WEAPONS', 40);

-- Flaws give points back (negative cost). At most one flaw per FLAWS member.
CREATE TABLE flaw (
	id          INTEGER PRIMARY KEY,
	name        TEXT NOT NULL,
	"desc"      TEXT NOT NULL,
	cost        INTEGER NOT NULL,
	short_name  TEXT NOT NULL UNIQUE        -- FLAWS
);
INSERT INTO flaw VALUES
	(1,  'Stim dependent',     'Reaches for a stim at the first sign of trouble',        -2, 'STIMULATED'),
	(2,  'Attention seeker',   'Has to be at the centre of things',                      -1, 'ATTENTION_SEEKER'),
	(3,  'Chatterbox',         'Fills the channel with noise',                           -1, 'SIGNAL_TO_NOISE'),
	(4,  'Selective deafness', 'Hears only the orders they like',                        -2, 'SELECTIVE_DEAFNESS'),
	(5,  'Memory lapses',      'Forgets what they were doing',                           -2, 'MEMORY_LAPSE'),
	(6,  'Short fuse',         'Equipment fails around them',                            -1, 'SHORT_CIRCUIT'),
	(7,  'Leech',              'Helps themselves to the crew''s knowledge',              -2, 'SIPHON'),
	(8,  'Suspicious',         'Trusts no one',                                          -1, 'SUSPICION'),
	(9,  'Bad vibes',          'Puts everyone on edge',                                  -1, 'BAD_VIBES'),
	(10, 'Fragile',            'Breaks easily',                                          -2, 'PORCELAIN');

CREATE TABLE flaw_phase (
	id     INTEGER NOT NULL REFERENCES flaw(id),
	phase  INTEGER NOT NULL REFERENCES phase(id),
	PRIMARY KEY (id, phase)
);
INSERT INTO flaw_phase SELECT f.id, p.id FROM flaw f CROSS JOIN phase p WHERE p.id >= 3;

CREATE TABLE relmod (
	id      INTEGER PRIMARY KEY,
	name    TEXT NOT NULL,
	"desc"  TEXT NOT NULL,
	cost    INTEGER NOT NULL
);
INSERT INTO relmod VALUES
	(1, 'Loner',        'Keeps the rest of the crew at arm''s length', 0),
	(2, 'Team player',  'Gets on with almost anyone',                  1),
	(3, 'Grudge holder','Never forgets a slight',                     -1);

CREATE TABLE relmod_phase (
	id     INTEGER NOT NULL REFERENCES relmod(id),
	phase  INTEGER NOT NULL REFERENCES phase(id),
	PRIMARY KEY (id, phase)
);
INSERT INTO relmod_phase VALUES (1, 2), (2, 2), (3, 2), (1, 4), (2, 4), (3, 5);

CREATE TABLE attrib_adjustment (
	id      INTEGER PRIMARY KEY,
	name    TEXT NOT NULL,
	"desc"  TEXT NOT NULL,
	cost    INTEGER NOT NULL
);
INSERT INTO attrib_adjustment VALUES
	(1, 'Spacer born',     'Born in low gravity, tall and light',       1),
	(2, 'Colony born',     'Born on a frontier world',                  1),
	(3, 'Vat grown',       'Grown to specification',                    1),
	(4, 'Station born',    'Born in the crowded corridors of a station', 1);

CREATE TABLE attrib_adjustment_phase (
	id     INTEGER NOT NULL REFERENCES attrib_adjustment(id),
	phase  INTEGER NOT NULL REFERENCES phase(id),
	PRIMARY KEY (id, phase)
);
INSERT INTO attrib_adjustment_phase VALUES (1, 1), (2, 1), (3, 1), (4, 1);

CREATE TABLE situation_adjustment (
	id      INTEGER PRIMARY KEY,
	name    TEXT NOT NULL,
	"desc"  TEXT NOT NULL,
	cost    INTEGER NOT NULL
);
INSERT INTO situation_adjustment VALUES
	(1, 'Raised alone',        'Grew up with few others around',          1),
	(2, 'Raised in the belt',  'Grew up in cramped mining habitats',      1),
	(3, 'Raised in a war zone','Grew up with violence all around',        1);

CREATE TABLE situation_adjustment_phase (
	id     INTEGER NOT NULL REFERENCES situation_adjustment(id),
	phase  INTEGER NOT NULL REFERENCES phase(id),
	PRIMARY KEY (id, phase)
);
INSERT INTO situation_adjustment_phase VALUES (1, 2), (2, 2), (3, 2);

CREATE VIEW vwPhases AS SELECT id, name, "desc", cost, min_age, max_age, years FROM phase ORDER BY id;
CREATE VIEW vwTrainers AS
	SELECT trainer_id, trainer_name, trainer_desc, cost, package_id FROM trainer ORDER BY trainer_id;
CREATE VIEW vwPhaseTrainers AS SELECT trainer_id, phase_id FROM phase_trainer ORDER BY trainer_id, phase_id;
CREATE VIEW vwSkillsAndAttributes AS
	SELECT s.skill_id AS skill_id, s.skill_name AS skill_name, s.skill_desc AS skill_desc,
	       s.boost_desc AS boost_desc, s.lower_desc AS lower_desc,
	       sa.attribute_name AS attribute_name, sa.attribute_bonus AS attribute_bonus
	FROM skill s JOIN skill_attribute sa ON sa.skill_id = s.skill_id
	ORDER BY s.skill_id, sa.attribute_name;
CREATE VIEW vwTrainersSkills AS SELECT trainer_id, skill_id, bonus FROM trainer_skill ORDER BY trainer_id, skill_id;
CREATE VIEW vwSkillsActions  AS SELECT skill_id, action_name FROM skill_action ORDER BY skill_id;
CREATE VIEW vwTemplateBackstoryFlaws AS
	SELECT f.id AS id, fp.phase AS phase, f.name AS name, f."desc" AS "desc", f.cost AS cost, f.short_name AS short_name
	FROM flaw f JOIN flaw_phase fp ON fp.id = f.id ORDER BY f.id, fp.phase;
CREATE VIEW vwTemplateBackstoryRelmods AS
	SELECT r.id AS id, rp.phase AS phase, r.name AS name, r."desc" AS "desc", r.cost AS cost
	FROM relmod r JOIN relmod_phase rp ON rp.id = r.id ORDER BY r.id, rp.phase;
CREATE VIEW vwTemplateBackstoryAttribAdjustments AS
	SELECT a.id AS id, ap.phase AS phase, a.name AS name, a."desc" AS "desc", a.cost AS cost
	FROM attrib_adjustment a JOIN attrib_adjustment_phase ap ON ap.id = a.id ORDER BY a.id, ap.phase;
CREATE VIEW vwTemplateBackstorySituationAdjustments AS
	SELECT s.id AS id, sp.phase AS phase, s.name AS name, s."desc" AS "desc", s.cost AS cost
	FROM situation_adjustment s JOIN situation_adjustment_phase sp ON sp.id = s.id ORDER BY s.id, sp.phase;
CREATE VIEW vwTemplateBackstorySkillSuitAttachments AS
	SELECT skill, attachment_name, weight FROM skill_suit_attachment ORDER BY skill;


-- =================================================================================================
-- 9. AGENTS
-- 1 Deadnaut (the player's crew), 2 Host (the crews of the ships), 3-8 the threats of the five
-- campaign stories plus the horror that possessed threats turn into.
-- Threats fight with their bodies (can_wield_artifacts = 0): their arm is always a claw and their
-- head may be a fanged maw. Each threat has three offensive damage effects, which its later
-- morphologies are built from.
-- =================================================================================================

CREATE TABLE situation_factor (
	id          INTEGER PRIMARY KEY,
	name        TEXT NOT NULL,
	"desc"      TEXT NOT NULL,
	short_name  TEXT NOT NULL UNIQUE        -- AgentManager.SituationFactors
);
INSERT INTO situation_factor VALUES
	(1, 'Isolation',   'Being cut off from the rest of the crew',  'ISOLATION'),
	(2, 'Collapse',    'Structures failing all around',            'COLLAPSE'),
	(3, 'Combat',      'Being under fire',                         'COMBAT'),
	(4, 'Death',       'Being around the dead',                    'DEATH'),
	(5, 'Confinement', 'Tight, enclosed spaces',                   'CONFINEMENT');

CREATE TABLE agent_template (
	agent_id             INTEGER PRIMARY KEY,
	agent_name           TEXT NOT NULL,
	agent_desc           TEXT NOT NULL,
	max_attributes       INTEGER NOT NULL,  -- total attribute points
	base_type_name       TEXT NOT NULL,     -- AgentTemplate.AgentClasses
	base_variant_name    TEXT NOT NULL,     -- AgentTemplate.AgentVariants
	is_base              INTEGER NOT NULL,
	can_wield_artifacts  INTEGER NOT NULL,
	can_wear_suit        INTEGER NOT NULL,
	agent_package_id     INTEGER NOT NULL DEFAULT 1 REFERENCES package(id)
);
INSERT INTO agent_template (agent_id, agent_name, agent_desc, max_attributes, base_type_name, base_variant_name, is_base, can_wield_artifacts, can_wear_suit) VALUES
	(1, 'Deadnaut',       'A cloned salvage operative',                           10, 'DEADNAUT', 'HUMAN',     1, 1, 1),
	(2, 'Host',           'The crew of a lost ship',                              12, 'HOST',     'SOPHONT',   1, 1, 1),
	(3, 'Plague carrier', 'A crew member remade by an engineered disease',         14, 'MUTANT',   'DISEASED',  1, 0, 0),
	(4, 'Augment',        'A crew member rebuilt by genetic enhancement',         15, 'MUTANT',   'ENHANCED',  1, 0, 0),
	(5, 'Thrall',         'A body worn by something else',                        13, 'AFTERLIFE','POSSESSED', 1, 0, 0),
	(6, 'Abomination',    'What the thing inside a thrall becomes',               16, 'DEMIGOD',  'HORROR',    1, 0, 0),
	(7, 'Swarmer',        'A fast creature that came through the wormhole',       12, 'BESTIAL',  'CRITTER',   1, 0, 0),
	(8, 'Revenant',       'The restless dead of a plundered ship',                14, 'SPECTRAL', 'GHOST',     1, 0, 0);

-- One row per attribute (VIGOR, ACUITY, WITS, GRIT); att_bias is an AgentTemplate.Biases member.
CREATE TABLE agent_attribute (
	agent_id  INTEGER NOT NULL REFERENCES agent_template(agent_id),
	att_name  TEXT NOT NULL,
	att_min   INTEGER NOT NULL,
	att_max   INTEGER NOT NULL,
	att_bias  TEXT NOT NULL,
	PRIMARY KEY (agent_id, att_name)
);
INSERT INTO agent_attribute VALUES
	(1, 'VIGOR', 1, 5, 'ANY'),      (1, 'ACUITY', 1, 5, 'ANY'),      (1, 'WITS', 1, 5, 'ANY'),     (1, 'GRIT', 1, 5, 'ANY'),
	(2, 'VIGOR', 1, 5, 'GENERATE'), (2, 'ACUITY', 1, 5, 'GENERATE'), (2, 'WITS', 1, 5, 'GENERATE'), (2, 'GRIT', 1, 5, 'GENERATE'),
	(3, 'VIGOR', 2, 6, 'HIGH'),     (3, 'ACUITY', 1, 4, 'LOW'),      (3, 'WITS', 1, 3, 'LOW'),     (3, 'GRIT', 2, 6, 'GENERATE'),
	(4, 'VIGOR', 2, 6, 'HIGH'),     (4, 'ACUITY', 2, 6, 'HIGH'),     (4, 'WITS', 1, 5, 'GENERATE'), (4, 'GRIT', 1, 5, 'ANY'),
	(5, 'VIGOR', 2, 5, 'GENERATE'), (5, 'ACUITY', 1, 5, 'ANY'),      (5, 'WITS', 1, 4, 'LOW'),     (5, 'GRIT', 2, 6, 'HIGH'),
	(6, 'VIGOR', 3, 7, 'HIGH'),     (6, 'ACUITY', 1, 5, 'GENERATE'), (6, 'WITS', 1, 4, 'LOW'),     (6, 'GRIT', 3, 7, 'HIGH'),
	(7, 'VIGOR', 1, 4, 'LOW'),      (7, 'ACUITY', 2, 6, 'HIGH'),     (7, 'WITS', 1, 3, 'LOW'),     (7, 'GRIT', 1, 5, 'GENERATE'),
	(8, 'VIGOR', 1, 4, 'LOW'),      (8, 'ACUITY', 2, 6, 'GENERATE'), (8, 'WITS', 2, 6, 'HIGH'),    (8, 'GRIT', 2, 6, 'HIGH');

-- Display names given to every template of a variant (each variant listed needs a template).
CREATE TABLE agent_alt_name (
	alt_name  TEXT NOT NULL,
	variant   TEXT NOT NULL,                -- AgentTemplate.AgentVariants
	PRIMARY KEY (variant, alt_name)
);
INSERT INTO agent_alt_name VALUES
	('Deadnaut', 'HUMAN'), ('Salvage clone', 'HUMAN'),
	('Crew', 'SOPHONT'), ('Ship''s company', 'SOPHONT'),
	('Plague carrier', 'DISEASED'), ('Infected', 'DISEASED'),
	('Augment', 'ENHANCED'), ('Enhanced', 'ENHANCED'),
	('Thrall', 'POSSESSED'), ('Possessed', 'POSSESSED'),
	('Abomination', 'HORROR'), ('Horror', 'HORROR'),
	('Swarmer', 'CRITTER'), ('Creature', 'CRITTER'),
	('Revenant', 'GHOST'), ('Spectre', 'GHOST');

CREATE TABLE agent_action (
	agent_id       INTEGER NOT NULL REFERENCES agent_template(agent_id),
	action_name    TEXT NOT NULL REFERENCES action(name),
	item_required  INTEGER NOT NULL,
	passive        INTEGER NOT NULL,
	PRIMARY KEY (agent_id, action_name)
);
INSERT INTO agent_action VALUES
	(1, 'MOVE', 0, 0), (1, 'ATTACK', 1, 0), (1, 'HACK', 1, 0), (1, 'PING', 1, 0), (1, 'PROTECT', 1, 0),
	(1, 'INVESTIGATE', 0, 0), (1, 'RESEARCH', 0, 0), (1, 'DOWNLOAD', 0, 0), (1, 'HIDE', 0, 0),
	(1, 'DETECT', 0, 1), (1, 'DODGE', 0, 1), (1, 'COUNTERATTACK', 0, 1),
	(2, 'MOVE', 0, 0), (2, 'DETECT', 0, 1);
INSERT INTO agent_action SELECT a.agent_id, x.action_name, 0, x.passive
	FROM agent_template a CROSS JOIN (
		SELECT 'MOVE' AS action_name, 0 AS passive UNION ALL SELECT 'ATTACK', 0 UNION ALL
		SELECT 'DETECT', 1 UNION ALL SELECT 'DODGE', 1 UNION ALL SELECT 'COUNTERATTACK', 1) x
	WHERE a.agent_id >= 3;

CREATE TABLE agent_culture_bias (
	agent_id        INTEGER NOT NULL REFERENCES agent_template(agent_id),
	dimension_name  TEXT NOT NULL REFERENCES culture_dimension(name),
	bias_name       TEXT NOT NULL,          -- AgentTemplate.Biases
	PRIMARY KEY (agent_id, dimension_name)
);
-- The host's culture is rolled for each campaign; its strongest aspects name its ships and crew.
INSERT INTO agent_culture_bias VALUES
	(2, 'TRUSTWORTHINESS', 'GENERATE'), (2, 'PEACEFULNESS', 'GENERATE'), (2, 'ENVIRONMENTALIST', 'GENERATE'),
	(2, 'EXPANSIONIST', 'GENERATE'), (2, 'SOCIALIST', 'GENERATE');

CREATE TABLE agent_characteristic_bias (
	agent_id        INTEGER NOT NULL REFERENCES agent_template(agent_id),
	dimension_name  TEXT NOT NULL REFERENCES characteristic_dimension(name),
	bias_name       TEXT NOT NULL,          -- AgentTemplate.Biases
	PRIMARY KEY (agent_id, dimension_name)
);
INSERT INTO agent_characteristic_bias VALUES
	(2, 'HOSTILITY', 'LOW'), (2, 'PATTERN', 'ANY'), (2, 'MYSTERY', 'LOW'),
	(3, 'HOSTILITY', 'HIGH'), (3, 'BRUTALITY', 'GENERATE'), (3, 'COORDINATION', 'LOW'), (3, 'HORROR', 'GENERATE'),
	(3, 'MYSTERY', 'LOW'), (3, 'REGENERATION', 'GENERATE'),
	(4, 'HOSTILITY', 'HIGH'), (4, 'BRUTALITY', 'HIGH'), (4, 'COORDINATION', 'HIGH'), (4, 'HORROR', 'LOW'),
	(4, 'MYSTERY', 'GENERATE'), (4, 'VULNERABILITY', 'LOW'),
	(5, 'HOSTILITY', 'GENERATE'), (5, 'BRUTALITY', 'HIGH'), (5, 'CONTROL', 'HIGH'), (5, 'HORROR', 'HIGH'),
	(5, 'MYSTERY', 'GENERATE'), (5, 'DRAGGING', 'GENERATE'),
	(6, 'HOSTILITY', 'HIGH'), (6, 'BRUTALITY', 'HIGH'), (6, 'HORROR', 'HIGH'), (6, 'MYSTERY', 'HIGH'),
	(6, 'REGENERATION', 'GENERATE'), (6, 'DRAGGING', 'HIGH'),
	(7, 'HOSTILITY', 'GENERATE'), (7, 'BRUTALITY', 'GENERATE'), (7, 'COORDINATION', 'HIGH'), (7, 'PATTERN', 'LOW'),
	(7, 'HORROR', 'GENERATE'), (7, 'MYSTERY', 'LOW'),
	(8, 'HOSTILITY', 'GENERATE'), (8, 'BRUTALITY', 'GENERATE'), (8, 'VULNERABILITY', 'HIGH'), (8, 'HORROR', 'HIGH'),
	(8, 'MYSTERY', 'HIGH'), (8, 'RESURRECTION', 'GENERATE');
-- Every agent that can fight has a bias for every dimension (its combat profile reads them all): the traits a
-- threat lacks are low.
INSERT INTO agent_characteristic_bias VALUES
	(2, 'BRUTALITY', 'LOW'), (2, 'COORDINATION', 'LOW'), (2, 'CONTROL', 'LOW'), (2, 'VULNERABILITY', 'LOW'), (2, 'HORROR', 'LOW'), (2, 'DRAGGING', 'LOW'), (2, 'REGENERATION', 'LOW'), (2, 'RESURRECTION', 'LOW'),
	(3, 'CONTROL', 'LOW'), (3, 'VULNERABILITY', 'LOW'), (3, 'PATTERN', 'LOW'), (3, 'DRAGGING', 'LOW'), (3, 'RESURRECTION', 'LOW'),
	(4, 'CONTROL', 'LOW'), (4, 'PATTERN', 'LOW'), (4, 'DRAGGING', 'LOW'), (4, 'REGENERATION', 'LOW'), (4, 'RESURRECTION', 'LOW'),
	(5, 'COORDINATION', 'LOW'), (5, 'VULNERABILITY', 'LOW'), (5, 'PATTERN', 'LOW'), (5, 'REGENERATION', 'LOW'), (5, 'RESURRECTION', 'LOW'),
	(6, 'COORDINATION', 'LOW'), (6, 'CONTROL', 'LOW'), (6, 'VULNERABILITY', 'LOW'), (6, 'PATTERN', 'LOW'), (6, 'RESURRECTION', 'LOW'),
	(7, 'CONTROL', 'LOW'), (7, 'VULNERABILITY', 'LOW'), (7, 'DRAGGING', 'LOW'), (7, 'REGENERATION', 'LOW'), (7, 'RESURRECTION', 'LOW'),
	(8, 'COORDINATION', 'LOW'), (8, 'CONTROL', 'LOW'), (8, 'PATTERN', 'LOW'), (8, 'DRAGGING', 'LOW'), (8, 'REGENERATION', 'LOW');

CREATE TABLE agent_body_size (
	agent_id   INTEGER NOT NULL REFERENCES agent_template(agent_id),
	size_name  TEXT NOT NULL REFERENCES body_size(name),
	weight     INTEGER NOT NULL,
	PRIMARY KEY (agent_id, size_name)
);
INSERT INTO agent_body_size VALUES
	(1, 'MEDIUM', 100),
	(2, 'SMALL', 30), (2, 'MEDIUM', 50), (2, 'LARGE', 20),
	(3, 'MEDIUM', 100),
	(4, 'LARGE', 100),
	(5, 'MEDIUM', 100),
	(6, 'LARGE', 60), (6, 'HUGE', 40),
	(7, 'SMALL', 70), (7, 'TINY', 30),
	(8, 'MEDIUM', 100);

-- Body plan: how many of each part (HAND and FOOT copy the count of ARM and LEG).
CREATE TABLE agent_body_part_number (
	agent_id   INTEGER NOT NULL REFERENCES agent_template(agent_id),
	part_name  TEXT NOT NULL REFERENCES body_part_category(name),
	"min"      INTEGER NOT NULL,
	"max"      INTEGER NOT NULL,
	symmetry   INTEGER NOT NULL,            -- 1 = always an even count
	PRIMARY KEY (agent_id, part_name)
);
INSERT INTO agent_body_part_number VALUES
	(1, 'Body', 1, 1, 0), (1, 'Head', 1, 1, 0), (1, 'Arm', 2, 2, 1), (1, 'Hand', 2, 2, 1),
	(1, 'Leg', 2, 2, 1), (1, 'Foot', 2, 2, 1), (1, 'Skin', 1, 1, 0),
	(2, 'Body', 1, 1, 0), (2, 'Head', 1, 1, 0), (2, 'Arm', 2, 2, 1), (2, 'Hand', 2, 2, 1),
	(2, 'Leg', 2, 2, 1), (2, 'Foot', 2, 2, 1), (2, 'Skin', 1, 1, 0),
	(3, 'Body', 1, 1, 0), (3, 'Head', 1, 1, 0), (3, 'Arm', 2, 2, 1), (3, 'Leg', 2, 2, 1), (3, 'Skin', 1, 1, 0),
	(4, 'Body', 1, 1, 0), (4, 'Head', 1, 1, 0), (4, 'Arm', 2, 2, 1), (4, 'Leg', 2, 2, 1), (4, 'Skin', 1, 1, 0),
	(5, 'Body', 1, 1, 0), (5, 'Head', 1, 1, 0), (5, 'Arm', 2, 2, 1), (5, 'Leg', 2, 2, 1), (5, 'Skin', 1, 1, 0),
	(6, 'Body', 1, 1, 0), (6, 'Head', 1, 2, 0), (6, 'Arm', 2, 4, 1), (6, 'Leg', 2, 2, 1), (6, 'Skin', 1, 1, 0),
	(7, 'Body', 1, 1, 0), (7, 'Head', 1, 1, 0), (7, 'Arm', 2, 2, 1), (7, 'Leg', 4, 6, 1), (7, 'Skin', 1, 1, 0),
	(8, 'Body', 1, 1, 0), (8, 'Head', 1, 1, 0), (8, 'Arm', 2, 2, 1), (8, 'Skin', 1, 1, 0);

-- Which body-part artifacts a template is built from, by weight.
CREATE TABLE agent_body_part_preference (
	agent_id     INTEGER NOT NULL REFERENCES agent_template(agent_id),
	artifact_id  INTEGER NOT NULL REFERENCES artifact(artifact_id),
	weight       INTEGER NOT NULL,
	PRIMARY KEY (agent_id, artifact_id)
);
INSERT INTO agent_body_part_preference
	SELECT a.agent_id, p.artifact_id, 100
	FROM agent_template a CROSS JOIN (SELECT 501 AS artifact_id UNION ALL SELECT 502 UNION ALL SELECT 503
		UNION ALL SELECT 504 UNION ALL SELECT 505 UNION ALL SELECT 506 UNION ALL SELECT 507) p
	WHERE a.agent_id IN (1, 2);
INSERT INTO agent_body_part_preference
	SELECT a.agent_id, p.artifact_id, p.weight
	FROM agent_template a CROSS JOIN (SELECT 501 AS artifact_id, 100 AS weight UNION ALL SELECT 502, 30
		UNION ALL SELECT 512, 70 UNION ALL SELECT 511, 100 UNION ALL SELECT 505, 100 UNION ALL SELECT 507, 100) p
	WHERE a.agent_id >= 3;

CREATE TABLE agent_motility (
	agent_id       INTEGER NOT NULL REFERENCES agent_template(agent_id),
	motility_name  TEXT NOT NULL REFERENCES motility(name),
	weight         INTEGER NOT NULL,
	PRIMARY KEY (agent_id, motility_name)
);
INSERT INTO agent_motility VALUES
	(1, 'GROUND', 100), (2, 'GROUND', 100), (3, 'GROUND', 100),
	(4, 'GROUND', 70), (4, 'JUMPING', 30),
	(5, 'GROUND', 100), (6, 'GROUND', 100),
	(7, 'GROUND', 50), (7, 'JUMPING', 50),
	(8, 'AERIAL', 60), (8, 'INSTANT', 40);

CREATE TABLE agent_body_composition (
	agent_id          INTEGER NOT NULL REFERENCES agent_template(agent_id),
	composition_name  TEXT NOT NULL REFERENCES body_composition_category(name),
	weight            INTEGER NOT NULL,
	PRIMARY KEY (agent_id, composition_name)
);
INSERT INTO agent_body_composition VALUES
	(1, 'Endoskeletal', 100),
	(2, 'Endoskeletal', 70), (2, 'Exoskeletal', 30),
	(3, 'Endoskeletal', 100), (4, 'Endoskeletal', 100), (5, 'Endoskeletal', 100),
	(6, 'Hydrastatic', 100), (7, 'Exoskeletal', 100), (8, 'Ethereal', 100);

CREATE TABLE agent_damage_effect_defense (
	agent_id     INTEGER NOT NULL REFERENCES agent_template(agent_id),
	effect_name  TEXT NOT NULL REFERENCES damage_effect(name),
	weight       INTEGER NOT NULL,
	PRIMARY KEY (agent_id, effect_name)
);
INSERT INTO agent_damage_effect_defense VALUES
	(3, 'CHEMICAL', 60), (3, 'COLD', 40),
	(4, 'SHOCK', 50), (4, 'HEAT', 50),
	(5, 'NEURAL', 60), (5, 'SPECTRAL', 40),
	(6, 'SPECTRAL', 50), (6, 'HEAT', 50),
	(7, 'CHEMICAL', 50), (7, 'SONIC', 50),
	(8, 'SPECTRAL', 70), (8, 'COLD', 30);

CREATE TABLE agent_damage_effect_offense (
	agent_id     INTEGER NOT NULL REFERENCES agent_template(agent_id),
	effect_name  TEXT NOT NULL REFERENCES damage_effect(name),
	weight       INTEGER NOT NULL,
	PRIMARY KEY (agent_id, effect_name)
);
INSERT INTO agent_damage_effect_offense VALUES
	(3, 'CHEMICAL', 60), (3, 'NEURAL', 30), (3, 'COLD', 10),
	(4, 'SHOCK', 50), (4, 'HEAT', 30), (4, 'CYBER', 20),
	(5, 'NEURAL', 50), (5, 'SPECTRAL', 30), (5, 'HEAT', 20),
	(6, 'SPECTRAL', 50), (6, 'NEURAL', 30), (6, 'SONIC', 20),
	(7, 'CHEMICAL', 50), (7, 'SONIC', 30), (7, 'SHOCK', 20),
	(8, 'SPECTRAL', 60), (8, 'COLD', 25), (8, 'NEURAL', 15);

CREATE TABLE agent_damage_method_offense (
	agent_id     INTEGER NOT NULL REFERENCES agent_template(agent_id),
	method_name  TEXT NOT NULL REFERENCES damage_method(name),
	weight       INTEGER NOT NULL,
	PRIMARY KEY (agent_id, method_name)
);
INSERT INTO agent_damage_method_offense VALUES
	(1, 'BALLISTIC', 100), (2, 'BALLISTIC', 100),
	(3, 'MELEE', 100), (4, 'MELEE', 100), (5, 'MELEE', 100),
	(6, 'MELEE', 70), (6, 'BLAST', 30),
	(7, 'MELEE', 100), (8, 'MELEE', 100);

CREATE TABLE agent_damage_method_defense (
	agent_id     INTEGER NOT NULL REFERENCES agent_template(agent_id),
	method_name  TEXT NOT NULL REFERENCES damage_method(name),
	weight       INTEGER NOT NULL,
	PRIMARY KEY (agent_id, method_name)
);
INSERT INTO agent_damage_method_defense VALUES
	(3, 'MELEE', 100),
	(4, 'BALLISTIC', 60), (4, 'BLAST', 40),
	(5, 'MELEE', 100),
	(6, 'BALLISTIC', 50), (6, 'BEAM', 50),
	(7, 'BLAST', 100),
	(8, 'BALLISTIC', 70), (8, 'BEAM', 30);

CREATE TABLE agent_gender (
	agent_id     INTEGER NOT NULL REFERENCES agent_template(agent_id),
	gender_name  TEXT NOT NULL,             -- AgentTemplate.Genders
	weight       INTEGER NOT NULL,
	PRIMARY KEY (agent_id, gender_name)
);
INSERT INTO agent_gender VALUES
	(1, 'MALE', 50), (1, 'FEMALE', 50),
	(2, 'MALE', 45), (2, 'FEMALE', 45), (2, 'NONE', 10),
	(3, 'NONE', 100), (4, 'NONE', 100), (5, 'NONE', 100), (6, 'NONE', 100), (7, 'NONE', 100), (8, 'NONE', 100);

-- Templates without names of their own get names made from their culture's words.
CREATE TABLE agent_first_name (
	agent_id     INTEGER NOT NULL,
	first_name   TEXT NOT NULL,
	gender_name  TEXT NOT NULL,
	weight       INTEGER NOT NULL,
	PRIMARY KEY (agent_id, gender_name, first_name),
	FOREIGN KEY (agent_id, gender_name) REFERENCES agent_gender(agent_id, gender_name)
);
INSERT INTO agent_first_name VALUES
	(1, 'Anders', 'MALE', 100), (1, 'Bram', 'MALE', 100), (1, 'Cole', 'MALE', 100), (1, 'Dmitri', 'MALE', 100),
	(1, 'Elias', 'MALE', 100), (1, 'Farid', 'MALE', 100), (1, 'Goran', 'MALE', 100), (1, 'Hiro', 'MALE', 100),
	(1, 'Idris', 'MALE', 100), (1, 'Jonas', 'MALE', 100), (1, 'Kofi', 'MALE', 100), (1, 'Luca', 'MALE', 100),
	(1, 'Matteo', 'MALE', 100), (1, 'Niko', 'MALE', 100), (1, 'Oren', 'MALE', 100), (1, 'Pavel', 'MALE', 100),
	(1, 'Ada', 'FEMALE', 100), (1, 'Bea', 'FEMALE', 100), (1, 'Cass', 'FEMALE', 100), (1, 'Dana', 'FEMALE', 100),
	(1, 'Elin', 'FEMALE', 100), (1, 'Freya', 'FEMALE', 100), (1, 'Greta', 'FEMALE', 100), (1, 'Hana', 'FEMALE', 100),
	(1, 'Ines', 'FEMALE', 100), (1, 'Jun', 'FEMALE', 100), (1, 'Kira', 'FEMALE', 100), (1, 'Lena', 'FEMALE', 100),
	(1, 'Mira', 'FEMALE', 100), (1, 'Nadia', 'FEMALE', 100), (1, 'Oksana', 'FEMALE', 100), (1, 'Priya', 'FEMALE', 100);

CREATE TABLE agent_second_name (
	agent_id     INTEGER NOT NULL REFERENCES agent_template(agent_id),
	second_name  TEXT NOT NULL,
	weight       INTEGER NOT NULL,
	PRIMARY KEY (agent_id, second_name)
);
INSERT INTO agent_second_name VALUES
	(1, 'Achterberg', 100), (1, 'Brandt', 100), (1, 'Castellan', 100), (1, 'Drozdov', 100),
	(1, 'Eriksen', 100), (1, 'Falk', 100), (1, 'Grieve', 100), (1, 'Haldane', 100),
	(1, 'Ivers', 100), (1, 'Jaroszek', 100), (1, 'Kaur', 100), (1, 'Lindqvist', 100),
	(1, 'Mbeki', 100), (1, 'Novak', 100), (1, 'Okafor', 100), (1, 'Petrov', 100),
	(1, 'Quist', 100), (1, 'Rourke', 100), (1, 'Sato', 100), (1, 'Tarkov', 100);

-- The Deadnaut's list is the starting equipment: every item on it is known from the start.
CREATE TABLE agent_accessible_artifact (
	artifact  INTEGER NOT NULL REFERENCES artifact(artifact_id),
	agent     INTEGER NOT NULL REFERENCES agent_template(agent_id),
	weight    INTEGER NOT NULL,
	PRIMARY KEY (agent, artifact)
);
INSERT INTO agent_accessible_artifact VALUES
	(601, 1, 100),                                  -- Standard suit
	(603, 1, 100),                                  -- Light rifle
	(607, 1, 50),                                   -- Light launcher (manual blast shot)
	(626, 1, 50),                                   -- Proximity mine
	(604, 1, 100), (610, 1, 100), (608, 1, 50),     -- Light pistol, Combat knife, Grenade
	(613, 1, 50), (614, 1, 50), (615, 1, 50), (616, 1, 50),   -- stims
	(622, 1, 100),                                  -- Base active sensor (ping)
	(620, 1, 50),                                   -- Base projector (lure)
	(619, 1, 50),                                   -- Base repulsor
	(617, 1, 50),                                   -- Base shield
	(618, 1, 50),                                   -- Base field
	(624, 1, 50);                                   -- Base hack tool

CREATE VIEW vwSituationFactors AS SELECT id, name, "desc", short_name FROM situation_factor ORDER BY id;
CREATE VIEW vwTemplateAllAgents AS
	SELECT t.agent_id AS agent_id, t.agent_name AS agent_name, t.agent_desc AS agent_desc,
	       t.max_attributes AS max_attributes, t.base_type_name AS base_type_name,
	       t.base_variant_name AS base_variant_name, t.is_base AS is_base,
	       t.can_wield_artifacts AS can_wield_artifacts, t.can_wear_suit AS can_wear_suit,
	       a.att_name AS att_name, a.att_min AS att_min, a.att_max AS att_max, a.att_bias AS att_bias,
	       t.agent_package_id AS agent_package_id
	FROM agent_template t JOIN agent_attribute a ON a.agent_id = t.agent_id
	ORDER BY t.agent_id, a.att_name;
CREATE VIEW vwTemplateAgentsAltNames AS SELECT alt_name, variant FROM agent_alt_name;
CREATE VIEW vwTemplateAgentsActions AS
	SELECT agent_id, action_name, item_required, passive FROM agent_action ORDER BY agent_id;
CREATE VIEW vwTemplateAgentsCultureBiases AS
	SELECT agent_id, dimension_name, bias_name FROM agent_culture_bias ORDER BY agent_id;
CREATE VIEW vwTemplateAgentsCharacteristicBiases AS
	SELECT agent_id, dimension_name, bias_name FROM agent_characteristic_bias ORDER BY agent_id;
CREATE VIEW vwTemplateAgentsBodySizes AS SELECT agent_id, size_name, weight FROM agent_body_size ORDER BY agent_id;
CREATE VIEW vwTemplateAgentsBodyPartNumbers AS
	SELECT agent_id, part_name, "min", "max", symmetry FROM agent_body_part_number ORDER BY agent_id;
CREATE VIEW vwTemplateAgentsBodyPartPreferences AS
	SELECT agent_id, artifact_id, weight FROM agent_body_part_preference ORDER BY agent_id, artifact_id;
CREATE VIEW vwTemplateAgentsMotilities AS
	SELECT agent_id, motility_name, weight FROM agent_motility ORDER BY agent_id;
CREATE VIEW vwTemplateAgentsBodyCompositions AS
	SELECT agent_id, composition_name, weight FROM agent_body_composition ORDER BY agent_id;
CREATE VIEW vwTemplateAgentsDamageEffectDefense AS
	SELECT agent_id, effect_name, weight FROM agent_damage_effect_defense ORDER BY agent_id, weight DESC;
CREATE VIEW vwTemplateAgentsDamageEffectOffense AS
	SELECT agent_id, effect_name, weight FROM agent_damage_effect_offense ORDER BY agent_id, weight DESC;
CREATE VIEW vwTemplateAgentsDamageMethodOffense AS
	SELECT agent_id, method_name, weight FROM agent_damage_method_offense ORDER BY agent_id, weight DESC;
CREATE VIEW vwTemplateAgentsDamageMethodDefense AS
	SELECT agent_id, method_name, weight FROM agent_damage_method_defense ORDER BY agent_id, weight DESC;
CREATE VIEW vwTemplateAgentsGenders AS SELECT agent_id, gender_name, weight FROM agent_gender ORDER BY agent_id;
CREATE VIEW vwTemplateAgentsFirstNames AS
	SELECT agent_id, first_name, gender_name, weight FROM agent_first_name ORDER BY agent_id;
CREATE VIEW vwTemplateAgentsSecondNames AS
	SELECT agent_id, second_name, weight FROM agent_second_name ORDER BY agent_id;
CREATE VIEW vwTemplateAgentsAccessibleArtifacts AS
	SELECT artifact, agent, weight FROM agent_accessible_artifact ORDER BY agent, artifact;


-- =================================================================================================
-- 10. CHATTER, PRONOUNS AND DESCRIPTIONS
-- A chat line is chosen by its ChatType and by what it refers to: nothing, an item, a room, a host
-- crew member, another agent, and optionally a second agent. The templates are every chat type
-- crossed with every one of those shapes; the %VARIABLE% placeholders are replaced by the names.
-- =================================================================================================

CREATE TABLE chat_variable (
	symbol  TEXT PRIMARY KEY                -- ChatVariables
);
INSERT INTO chat_variable VALUES
	('OTHER_PRIMARY_SINGLE'), ('OTHER_PRIMARY_MULTIPLE'), ('OTHER_SECONDARY_SINGLE'), ('OTHER_SECONDARY_MULTIPLE'),
	('OTHER_PRIMARY_HE_SHE_THEY'), ('OTHER_PRIMARY_HIS_HER_THEIR'), ('OTHER_PRIMARY_HEIS_SHEIS_THEYARE'),
	('OTHER_SECONDARY_HE_SHE_THEY'), ('OTHER_SECONDARY_HIS_HER_THEIR'), ('OTHER_SECONDARY_HEIS_SHEIS_THEYARE'),
	('ITEM_PRIMARY_SINGLE'), ('ITEM_PRIMARY_MULTIPLE'), ('ITEM_SECONDARY_SINGLE'), ('ITEM_SECONDARY_MULTIPLE'),
	('PARTITION_PRIMARY_SINGLE'), ('PARTITION_PRIMARY_MULTIPLE'), ('PARTITION_SECONDARY_SINGLE'),
	('PARTITION_SECONDARY_MULTIPLE'), ('OTHER_PRIMARY_NAME_AND_RANK');

CREATE TABLE chat_type (
	id          INTEGER PRIMARY KEY,
	short_name  TEXT NOT NULL UNIQUE,       -- ChatType
	phrase      TEXT NOT NULL
);
INSERT INTO chat_type VALUES
	(1, 'ORDER_RECEIVE', 'On it.'),
	(2, 'ORDER_PROGRESS', 'Working on it.'),
	(3, 'ORDER_SUCCESS', 'Done.'),
	(4, 'ORDER_FAIL', 'Can''t do that.'),
	(5, 'STABILITY_CHANGE', 'I''m not feeling right.'),
	(6, 'MISSION_PROGRESS', 'We''re getting somewhere.'),
	(7, 'HURRY_UP', 'We need to move.'),
	(8, 'BANTER', 'Quiet in here.'),
	(9, 'DESTINATION_REACHED', 'In position.'),
	(10, 'ROOM_DISCOVER', 'New area.'),
	(11, 'DOOR_CLOSED', 'Door''s shut.'),
	(12, 'HACK_COMPLETE', 'I''m in.'),
	(13, 'THREAT_DETECTED', 'Contact!'),
	(14, 'TARGET_ACQUIRED', 'Target acquired.'),
	(15, 'TARGET_LOST', 'Lost the target.'),
	(16, 'FIREWALL_PLACED', 'Firewall up.'),
	(17, 'SELF_HEALTH_REPORT_LOW', 'I''m hurt.'),
	(18, 'SELF_HEALTH_REPORT_NEAR_DEATH', 'I''m not going to make it.'),
	(19, 'OTHER_HEALTH_REPORT_LOW', 'They''re hurt.'),
	(20, 'OTHER_HEALTH_REPORT_NEAR_DEATH', 'They''re dying.'),
	(21, 'SIT_REPORT_SELF_ISOLATION_LOW', 'Too far from the others.'),
	(22, 'SIT_REPORT_SELF_ISOLATION_HIGH', 'I like it out here on my own.'),
	(23, 'SIT_REPORT_SELF_CONFINE_HIGH', 'Nice and snug in here.'),
	(24, 'SIT_REPORT_SELF_CONFINE_LOW', 'The walls are closing in.'),
	(25, 'SIT_REPORT_SELF_DESTRUCT_HIGH', 'Let it all come down.'),
	(26, 'SIT_REPORT_SELF_DESTRUCT_LOW', 'This place is falling apart.'),
	(27, 'SIT_REPORT_SELF_COMBAT_HIGH', 'Now this is more like it.'),
	(28, 'SIT_REPORT_SELF_COMBAT_LOW', 'I hate this fighting.'),
	(29, 'SIT_REPORT_SELF_CORPSE_HIGH', 'The dead don''t bother me.'),
	(30, 'SIT_REPORT_SELF_CORPSE_LOW', 'So many bodies.'),
	(31, 'SIT_REPORT_OTHER_ISOLATION_LOW', 'Someone''s too far out.'),
	(32, 'SIT_REPORT_OTHER_ISOLATION_HIGH', 'They seem fine on their own.'),
	(33, 'SIT_REPORT_OTHER_CONFINE_HIGH', 'They like it cramped.'),
	(34, 'SIT_REPORT_OTHER_CONFINE_LOW', 'They''re struggling in here.'),
	(35, 'SIT_REPORT_OTHER_DESTRUCT_HIGH', 'They''re enjoying the wreckage.'),
	(36, 'SIT_REPORT_OTHER_DESTRUCT_LOW', 'They''re rattled by the damage.'),
	(37, 'SIT_REPORT_OTHER_COMBAT_HIGH', 'They live for this.'),
	(38, 'SIT_REPORT_OTHER_COMBAT_LOW', 'They''re not coping with the fighting.'),
	(39, 'SIT_REPORT_OTHER_CORPSE_HIGH', 'The bodies don''t touch them.'),
	(40, 'SIT_REPORT_OTHER_CORPSE_LOW', 'The bodies are getting to them.'),
	(41, 'INTUITION_ROOM_DISCOVER', 'Something about this place.'),
	(42, 'INTUITION_ENEMIES_DISCOVERED', 'We''re not alone.'),
	(43, 'INTUITION_CLUES_DISCOVERED', 'There''s something here.'),
	(44, 'INTUITION_WATCHERS_DISCOVERED', 'Someone''s watching.'),
	(45, 'INTUITION_SENTINELS_DISCOVERED', 'Automated defences ahead.'),
	(46, 'CORPSE_INVESTIGATED', 'Poor soul.'),
	(47, 'ROOM_DECOMPRESSION', 'Hull breach!'),
	(48, 'TAKING_DAMAGE_IN_ROOM', 'This room is killing us.'),
	(49, 'MOVE_THROUGH_WALLS', 'It went through the wall!'),
	(50, 'GETTING_DRAGGED', 'It''s got me!'),
	(51, 'GETTING_DRAGGED_NO_BLADE', 'It''s got me and I''ve nothing to cut it with!'),
	(52, 'GETTING_DRAGGED_NO_SHIELD', 'It''s got me and my shield''s down!'),
	(53, 'OTHER_GETTING_DRAGGED', 'It''s taking them!'),
	(54, 'SEEN_PORTAL', 'What is that thing?'),
	(55, 'SEEN_ARTIFACT', 'Look at this.'),
	(56, 'WATCHER_RESET', 'The watcher''s reset.'),
	(57, 'HIGH_RESERVE', 'Reserve power is high.'),
	(58, 'LOW_RESERVE', 'Reserve power is low.'),
	(59, 'HIGH_ATMOS', 'Good air in here.'),
	(60, 'LOW_ATMOS', 'Air''s thin.'),
	(61, 'SEE_TELEPORT', 'It just vanished.'),
	(62, 'SEE_REGENERATED', 'It''s healing itself.'),
	(63, 'HIGH_SECURITY', 'Security is tight here.'),
	(64, 'LOW_SECURITY', 'Security is down here.'),
	(65, 'HIGH_LIGHTS', 'Lights are bright.'),
	(66, 'LOW_LIGHTS', 'Can''t see a thing.'),
	(67, 'POWER_BOOST', 'Power''s up.'),
	(68, 'POWER_REDUCE', 'Power''s down.'),
	(69, 'POWER_REPAIRED', 'Power''s restored.'),
	(70, 'ANTAG_STRAY_BULLETS', 'Watch your fire!'),
	(71, 'ANTAG_MISSED_SHOT', 'Can''t you hit anything?'),
	(72, 'ANTAG_GETTING_HURT', 'Stop getting in the way.'),
	(73, 'ANTAG_BLAME_DEATH', 'That death is on you.'),
	(74, 'ANTAG_SIGNALS', 'Keep the channel clear.'),
	(75, 'ANTAG_CLONE', 'You''re not the same since the cloning.'),
	(76, 'ANTAG_KNOWLEDGE', 'You don''t know what you''re doing.'),
	(77, 'ANTAG_HOME', 'I want to go home.'),
	(78, 'ANTAG_ENVIRO_ISOLATED_DISLIKE', 'Why did you leave me out here?'),
	(79, 'ANTAG_ENVIRO_ISOLATED_LIKE', 'Leave me be out here.'),
	(80, 'ANTAG_ENVIRO_CONFINED_DISLIKE', 'Get me out of this box.'),
	(81, 'ANTAG_ENVIRO_CONFINED_LIKE', 'Stop dragging me out into the open.'),
	(82, 'ANTAG_ENVIRO_DEATH_DISLIKE', 'Stop making me look at the dead.'),
	(83, 'ANTAG_ENVIRO_DEATH_LIKE', 'Let me look at them.'),
	(84, 'ANTAG_ENVIRO_COMBAT_DISLIKE', 'I didn''t sign up for a war.'),
	(85, 'ANTAG_ENVIRO_COMBAT_LIKE', 'Let me at them.'),
	(86, 'ANTAG_ENVIRO_DESTRUCTION_LIKE', 'Let it burn.'),
	(87, 'ANTAG_ENVIRO_DESTRUCTION_DISLIKE', 'Stop wrecking the place.'),
	(88, 'ANTAG_FLAW_BAD_VIBES', 'You give me the creeps.'),
	(89, 'ANTAG_FLAW_SUSPICION', 'I don''t trust you.'),
	(90, 'ANTAG_FLAW_SIPHON', 'Stop taking what isn''t yours.'),
	(91, 'ANTAG_FLAW_SHORT_CIRCUIT', 'Everything you touch breaks.'),
	(92, 'ANTAG_FLAW_SIGNAL_TO_NOISE', 'Stop talking.'),
	(93, 'ANTAG_FLAW_STIMULATED', 'Another stim? Really?'),
	(94, 'ANTAG_FLAW_PORCELAIN', 'Try not to break.'),
	(95, 'ANTAG_FLAW_ATTENTION_SEEKER', 'It''s not all about you.'),
	(96, 'ANTAG_FLAW_SELECTIVE_DEAFNESS', 'Did you even hear me?'),
	(97, 'ANTAG_FLAW_MEMORY_LAPSE', 'You forgot again?'),
	(98, 'ANTAG_DEFENSE', 'Leave them alone.'),
	(99, 'ANTAG_INTERJECT', 'Enough, both of you.'),
	(100, 'HELPING_HAND_SELF', 'Thanks for the help.'),
	(101, 'HELPING_HAND_OTHER', 'I''ve got you.'),
	(102, 'SEES_DEATH', 'We lost one.'),
	(103, 'RESCUES_DN', 'Pulled you out.'),
	(104, 'SEES_GHOST_INITIAL', 'Did you see that?'),
	(105, 'SEES_GHOST_AGAIN', 'It''s back.'),
	(106, 'SEES_ZOMBIE_DN_ONCE', 'That was one of ours.'),
	(107, 'SEES_TELEPORT', 'It blinked out of sight.'),
	(108, 'IS_TELEPORTED', 'Where am I?'),
	(109, 'FREE', '...');

-- What a line refers to, the text added for it, and the variables that text uses.
CREATE TABLE chat_shape (
	id      INTEGER PRIMARY KEY,            -- 0-9, the last digit of the template id
	suffix  TEXT NOT NULL
);
INSERT INTO chat_shape VALUES
	(0, ''),
	(1, ' (%ITEM_PRIMARY_SINGLE%)'),
	(2, ' (%PARTITION_PRIMARY_SINGLE%)'),
	(3, ' (%OTHER_PRIMARY_NAME_AND_RANK%)'),
	(4, ' (%OTHER_PRIMARY_SINGLE%)'),
	(5, ' %OTHER_SECONDARY_SINGLE%, with me.'),
	(6, ' (%ITEM_PRIMARY_SINGLE%) %OTHER_SECONDARY_SINGLE%, with me.'),
	(7, ' (%PARTITION_PRIMARY_SINGLE%) %OTHER_SECONDARY_SINGLE%, with me.'),
	(8, ' (%OTHER_PRIMARY_NAME_AND_RANK%) %OTHER_SECONDARY_SINGLE%, with me.'),
	(9, ' (%OTHER_PRIMARY_SINGLE%) %OTHER_SECONDARY_SINGLE%, with me.');

CREATE TABLE chat_shape_variable (
	shape_id         INTEGER NOT NULL REFERENCES chat_shape(id),
	variable_symbol  TEXT NOT NULL REFERENCES chat_variable(symbol),
	PRIMARY KEY (shape_id, variable_symbol)
);
INSERT INTO chat_shape_variable VALUES
	(1, 'ITEM_PRIMARY_SINGLE'), (2, 'PARTITION_PRIMARY_SINGLE'), (3, 'OTHER_PRIMARY_NAME_AND_RANK'),
	(4, 'OTHER_PRIMARY_SINGLE'),
	(5, 'OTHER_SECONDARY_SINGLE'),
	(6, 'ITEM_PRIMARY_SINGLE'), (6, 'OTHER_SECONDARY_SINGLE'),
	(7, 'PARTITION_PRIMARY_SINGLE'), (7, 'OTHER_SECONDARY_SINGLE'),
	(8, 'OTHER_PRIMARY_NAME_AND_RANK'), (8, 'OTHER_SECONDARY_SINGLE'),
	(9, 'OTHER_PRIMARY_SINGLE'), (9, 'OTHER_SECONDARY_SINGLE');

CREATE VIEW vwChatVariables AS SELECT symbol FROM chat_variable;
-- NEUTRAL templates suit a speaker of any tone.
CREATE VIEW vwTemplateChatsTypesTones AS
	SELECT t.id * 10 + s.id AS template_id, t.phrase || s.suffix AS template_text,
	       t.short_name AS chat_type_short_name, 'NEUTRAL' AS chat_tone_short_name
	FROM chat_type t CROSS JOIN chat_shape s
	ORDER BY template_id;
CREATE VIEW vwTemplateChatsWithVariables AS
	SELECT t.id * 10 + v.shape_id AS template_id, v.variable_symbol AS variable_symbol
	FROM chat_type t CROSS JOIN chat_shape_variable v
	ORDER BY template_id;

-- Pronouns: every gender, person and number.
CREATE TABLE pronoun_set (
	gender                TEXT NOT NULL,    -- AgentTemplate.Genders
	perspective           TEXT NOT NULL,    -- PronounPerspectives
	"grouping"            TEXT NOT NULL,    -- PronounGroups
	subject               TEXT NOT NULL,
	object                TEXT NOT NULL,
	possessive            TEXT NOT NULL,
	reflexive             TEXT NOT NULL,
	possessive_adjective  TEXT NOT NULL,
	PRIMARY KEY (gender, perspective, "grouping")
);
INSERT INTO pronoun_set
	SELECT g.gender, p.perspective, p."grouping", p.subject, p.object, p.possessive, p.reflexive, p.possessive_adjective
	FROM (SELECT 'MALE' AS gender UNION ALL SELECT 'FEMALE' UNION ALL SELECT 'NONE') g
	CROSS JOIN (
		SELECT 'FIRST_PERSON' AS perspective, 'SINGULAR' AS "grouping", 'I' AS subject, 'me' AS object, 'mine' AS possessive, 'myself' AS reflexive, 'my' AS possessive_adjective
		UNION ALL SELECT 'FIRST_PERSON',  'PLURAL',   'we',   'us',   'ours',   'ourselves',  'our'
		UNION ALL SELECT 'SECOND_PERSON', 'SINGULAR', 'you',  'you',  'yours',  'yourself',   'your'
		UNION ALL SELECT 'SECOND_PERSON', 'PLURAL',   'you',  'you',  'yours',  'yourselves', 'your'
		UNION ALL SELECT 'THIRD_PERSON',  'PLURAL',   'they', 'them', 'theirs', 'themselves', 'their') p;
INSERT INTO pronoun_set VALUES
	('MALE',   'THIRD_PERSON', 'SINGULAR', 'he',  'him', 'his',  'himself', 'his'),
	('FEMALE', 'THIRD_PERSON', 'SINGULAR', 'she', 'her', 'hers', 'herself', 'her'),
	('NONE',   'THIRD_PERSON', 'SINGULAR', 'it',  'it',  'its',  'itself',  'its');

CREATE VIEW vwPronounTable AS
	          SELECT gender, 'SUBJECT' AS pronoun_type, perspective, "grouping", subject AS pronoun FROM pronoun_set
	UNION ALL SELECT gender, 'OBJECT', perspective, "grouping", object FROM pronoun_set
	UNION ALL SELECT gender, 'POSSESSIVE', perspective, "grouping", possessive FROM pronoun_set
	UNION ALL SELECT gender, 'REFLEXIVE', perspective, "grouping", reflexive FROM pronoun_set
	UNION ALL SELECT gender, 'POSSESSIVE_ADJECTIVE', perspective, "grouping", possessive_adjective FROM pronoun_set;

-- Descriptions are looked up by (format, level, subject); the same wording serves every format.
CREATE TABLE description_format (
	format  TEXT PRIMARY KEY                -- ChatFormat
);
INSERT INTO description_format VALUES ('CHATTER'), ('CREWLOG'), ('LIBRARY'), ('BACKSTORY');

CREATE TABLE description_level (
	level  TEXT PRIMARY KEY,                -- RelativeDescriptionQualifiers
	word   TEXT NOT NULL
);
INSERT INTO description_level VALUES ('HIGH', 'High'), ('MED', 'Average'), ('LOW', 'Low'), ('VARIES', 'Variable');

CREATE TABLE attribute_description (
	attribute  TEXT PRIMARY KEY,            -- AgentTemplate.Attributes
	noun       TEXT NOT NULL
);
INSERT INTO attribute_description VALUES
	('VIGOR', 'physical strength'), ('ACUITY', 'perception'), ('WITS', 'intelligence'), ('GRIT', 'resolve');

CREATE VIEW vwAttributeDescriptions AS
	SELECT a.attribute AS attribute, l.level AS level, f.format AS format, l.word || ' ' || a.noun AS "text"
	FROM attribute_description a CROSS JOIN description_level l CROSS JOIN description_format f;

-- A high or low characteristic reads as its high or low aspect.
CREATE VIEW vwCharacteristicsDescriptions AS
	SELECT d.name AS dimension, l.level AS level, f.format AS format,
	       CASE l.level WHEN 'HIGH' THEN hi."desc" WHEN 'LOW' THEN lo."desc"
	                    WHEN 'MED' THEN 'Somewhere between ' || lower(lo.name) || ' and ' || lower(hi.name)
	                    ELSE 'Sometimes ' || lower(lo.name) || ', sometimes ' || lower(hi.name) END AS "text"
	FROM characteristic_dimension d
	JOIN characteristic_aspect lo ON lo.id = d.low
	JOIN characteristic_aspect hi ON hi.id = d.high
	CROSS JOIN description_level l CROSS JOIN description_format f;

CREATE VIEW vwCompositionDescriptions AS
	SELECT upper(c.name) AS composition, f.format AS format, c."desc" AS "text"
	FROM body_composition_category c CROSS JOIN description_format f;

CREATE VIEW vwCultureDescriptions AS
	SELECT d.name AS dimension, l.level AS level, f.format AS format,
	       CASE l.level WHEN 'HIGH' THEN hi."desc" WHEN 'LOW' THEN lo."desc"
	                    WHEN 'MED' THEN 'Balanced between ' || lower(lo.name) || ' and ' || lower(hi.name)
	                    ELSE 'Divided between ' || lower(lo.name) || ' and ' || lower(hi.name) END AS "text"
	FROM culture_dimension d
	JOIN culture_aspect lo ON lo.id = d.low
	JOIN culture_aspect hi ON hi.id = d.high
	CROSS JOIN description_level l CROSS JOIN description_format f;

CREATE VIEW vwSituationFactorDescriptions AS
	SELECT s.short_name AS factor, l.level AS level, f.format AS format,
	       CASE l.level WHEN 'HIGH' THEN 'Comfortable with ' WHEN 'LOW' THEN 'Unsettled by '
	                    WHEN 'MED' THEN 'Indifferent to ' ELSE 'Unpredictable about ' END || lower(s."desc") AS "text"
	FROM situation_factor s CROSS JOIN description_level l CROSS JOIN description_format f;


-- =================================================================================================
-- 11. PARTITIONS (rooms and corridors)
-- A room's floor plan is its layout pattern: one character per cell (symbols from
-- vwPlacesLayoutZones), rows separated by CR LF; the pattern has as many rows as the form is wide
-- (or as many as it is high, then it is turned). Corridors are one cell wide, as long as their
-- form's height, and have no layout (all open floor).
-- Every side of a room or corridor is an odd number of cells: the layout centres rooms and
-- corridors on one line, and only odd lengths meet edge to edge on both sides of a room.
-- =================================================================================================

CREATE TABLE partition (
	id          INTEGER PRIMARY KEY,
	name        TEXT NOT NULL,              -- the bridge must be named with "bridge"
	short_name  TEXT NOT NULL UNIQUE,       -- PlacesTemplateManager.PartitionTypes
	"desc"      TEXT NOT NULL,
	package     INTEGER NOT NULL DEFAULT 1 REFERENCES package(id)
);
INSERT INTO partition (id, name, short_name, "desc") VALUES
	(1,  'Bridge',          'BRIDGE',          'Command centre of the ship'),
	(2,  'Engine room',     'ENGINE_ROOM',     'Drives and reactor'),
	(3,  'Sick bay',        'SICK_BAY',        'Beds for the sick and injured'),
	(4,  'Medical lab',     'MEDICAL_LAB',     'Medical research'),
	(5,  'Tech lab',        'TECH_LAB',        'Engineering research'),
	(6,  'Weapon lab',      'WEAPON_LAB',      'Weapons research'),
	(7,  'Living quarters', 'LIVING_QUARTERS', 'Crew cabins'),
	(8,  'Dormitory',       'DORMITORY',       'Shared sleeping space'),
	(9,  'Galley',          'GALLEY',          'Where the food is made'),
	(10, 'Dining area',     'DINING_AREA',     'Where the crew eats'),
	(11, 'Social room',     'SOCIAL_ROOM',     'Where the crew rests'),
	(12, 'Storeroom',       'STOREROOM',       'Supplies and spares'),
	(13, 'Cargo hold',      'CARGO_HOLD',      'Where the cargo travels'),
	(14, 'Hangar',          'HANGER',          'Shuttles and drones'),
	(15, 'Store',           'STORE',           'A shop for the crew'),
	(16, 'School',          'SCHOOL',          'Where the young learn'),
	(17, 'Hall',            'HALL',            'A large meeting space'),
	(18, 'Archives',        'ARCHIVES',        'Records of the ship'),
	(19, 'Morgue',          'MORGUE',          'Where the dead are kept'),
	(20, 'Corridor',        'CORRIDOR',        'A passage between rooms'),
	(21, 'Cell',            'CELL',            'A locked holding cell');

CREATE TABLE layout (
	id          INTEGER PRIMARY KEY,
	name        TEXT NOT NULL,
	"desc"      TEXT NOT NULL,
	short_name  TEXT NOT NULL UNIQUE,       -- PlacesTemplateManager.PartitionLayouts
	pattern     TEXT NOT NULL
);
-- Written with '|' between rows for readability; the CR LF row separators are put in below.
INSERT INTO layout VALUES
	(1, 'Small square A', 'Furniture at the centre',   'SMALL_SQUARE_A', 'x###x|#...#|#.g.#|#...#|x###x'),
	(2, 'Small square B', 'Wall furniture only',       'SMALL_SQUARE_B', 'x###x|#...#|#...#|#...#|x###x'),
	(3, 'Small square C', 'Furniture in two corners',  'SMALL_SQUARE_C', 'x###x|#g..#|#...#|#..g#|x###x'),
	(4, 'Medium rect A',  'Furniture at both ends',    'MED_RECT_A',     'x#######x|#.......#|#.g...g.#|#.......#|x#######x'),
	(5, 'Medium rect B',  'A large central piece',     'MED_RECT_B',     'x#######x|#.......#|#...ss..#|#.......#|x#######x'),
	(6, 'Medium rect C',  'Furniture in two corners',  'MED_RECT_C',     'x#######x|#g......#|#.......#|#......g#|x#######x'),
	(7, 'Large square A', 'Four pieces and a centre',  'LARGE_SQUARE_A', 'x#######x|#.......#|#.g...g.#|#.......#|#...ss..#|#...ss..#|#.g...g.#|#.......#|x#######x'),
	(8, 'Large square B', 'Four free pieces',          'LARGE_SQUARE_B', 'x#######x|#.......#|#.......#|#..g.g..#|#.......#|#..g.g..#|#.......#|#.......#|x#######x'),
	(9, 'Large square C', 'Large pieces in a ring',    'LARGE_SQUARE_C', 'x#######x|#.......#|#.s...s.#|#.......#|#...gg..#|#...gg..#|#.s...s.#|#.......#|x#######x');
UPDATE layout SET pattern = replace(pattern, '|', char(13, 10));

CREATE TABLE partition_form (
	id                 INTEGER PRIMARY KEY,
	name               TEXT NOT NULL,
	"desc"             TEXT NOT NULL,
	width              INTEGER NOT NULL,
	height             INTEGER NOT NULL,
	short_name         TEXT NOT NULL UNIQUE, -- PlacesTemplateManager.PartitionForms
	joining_partition  INTEGER NOT NULL      -- 1 = a corridor
);
INSERT INTO partition_form VALUES
	(1,  'Small room',           '5 by 5',        5,  5, 'SMALL',           0),
	(2,  'Medium room',          '5 by 9',        5,  9, 'MEDIUM',          0),
	(3,  'Large room',           '9 by 9',        9,  9, 'LARGE',           0),
	(4,  'Hatchway',             '1 cell',        1,  1, 'SM_CORRIDOR',     1),
	(5,  'Short corridor',       '5 cells',       1,  5, 'SM_5_CORRIDOR',   1),
	(6,  'Short corridor',       '7 cells',       1,  7, 'SM_7_CORRIDOR',   1),
	(7,  'Short corridor',       '9 cells',       1,  9, 'SM_9_CORRIDOR',   1),
	(8,  'Short corridor',       '11 cells',      1, 11, 'SM_11_CORRIDOR',  1),
	(9,  'Corridor',             '13 cells',      1, 13, 'MED_CORRIDOR',    1),
	(10, 'Corridor',             '15 cells',      1, 15, 'MED_15_CORRIDOR', 1),
	(11, 'Corridor',             '17 cells',      1, 17, 'MED_17_CORRIDOR', 1),
	(12, 'Corridor',             '19 cells',      1, 19, 'MED_19_CORRIDOR', 1),
	(13, 'Corridor',             '21 cells',      1, 21, 'MED_21_CORRIDOR', 1),
	(14, 'Long corridor',        '23 cells',      1, 23, 'LG_CORRIDOR',     1),
	(15, 'Long corridor',        '25 cells',      1, 25, 'LG_25_CORRIDOR',  1),
	(16, 'Long corridor',        '27 cells',      1, 27, 'LG_27_CORRIDOR',  1),
	(17, 'Long corridor',        '29 cells',      1, 29, 'LG_29_CORRIDOR',  1),
	(18, 'Entrance corridor',    '3 cells',       1,  3, 'ENT_CORRIDOR',    1);

CREATE TABLE form_layout (
	form_short_name    TEXT NOT NULL REFERENCES partition_form(short_name),
	layout_short_name  TEXT NOT NULL REFERENCES layout(short_name),
	weight             INTEGER NOT NULL,
	PRIMARY KEY (form_short_name, layout_short_name)
);
INSERT INTO form_layout VALUES
	('SMALL',  'SMALL_SQUARE_A', 40), ('SMALL',  'SMALL_SQUARE_B', 30), ('SMALL',  'SMALL_SQUARE_C', 30),
	('MEDIUM', 'MED_RECT_A', 40),     ('MEDIUM', 'MED_RECT_B', 30),     ('MEDIUM', 'MED_RECT_C', 30),
	('LARGE',  'LARGE_SQUARE_A', 40), ('LARGE',  'LARGE_SQUARE_B', 30), ('LARGE',  'LARGE_SQUARE_C', 30);

-- Furniture each room may hold: at most "max" of each piece. The bridge always gets its computer.
CREATE TABLE artifact_partition (
	partition_id  INTEGER NOT NULL REFERENCES partition(id),
	artifact_id   INTEGER NOT NULL REFERENCES artifact(artifact_id),
	"min"         INTEGER NOT NULL,
	"max"         INTEGER NOT NULL,
	package_id    INTEGER NOT NULL DEFAULT 1 REFERENCES package(id),
	PRIMARY KEY (partition_id, artifact_id)
);
INSERT INTO artifact_partition (partition_id, artifact_id, "min", "max") VALUES
	(1, 702, 1, 1), (1, 707, 0, 1),
	(2, 704, 0, 1), (2, 708, 0, 2), (2, 705, 0, 2),
	(3, 706, 0, 2), (3, 705, 0, 1),
	(4, 709, 0, 2), (4, 704, 0, 1),
	(5, 709, 0, 2), (5, 704, 0, 1),
	(6, 709, 0, 1), (6, 705, 0, 2), (6, 704, 0, 1),
	(7, 706, 0, 3), (7, 705, 0, 2), (7, 707, 0, 1),
	(8, 706, 0, 4), (8, 705, 0, 2),
	(9, 707, 0, 2), (9, 708, 0, 1),
	(10, 707, 0, 3),
	(11, 707, 0, 2),
	(12, 708, 0, 3), (12, 705, 0, 1), (12, 704, 0, 1),
	(13, 708, 0, 4), (13, 704, 0, 1),
	(14, 708, 0, 3),
	(15, 708, 0, 2), (15, 707, 0, 1),
	(16, 707, 0, 2), (16, 704, 0, 1),
	(17, 707, 0, 2),
	(18, 704, 0, 2), (18, 705, 0, 2),
	(19, 706, 0, 2),
	(21, 706, 0, 1);

CREATE VIEW vwPlacesPartitions AS SELECT id, name, short_name, "desc", package FROM partition ORDER BY id;
CREATE VIEW vwPlacesLayouts AS SELECT id, name, "desc", short_name, pattern FROM layout ORDER BY id;
CREATE VIEW vwPlacesPartitionFormTypes AS
	SELECT id, name, "desc", width, height, short_name, joining_partition FROM partition_form ORDER BY id;
CREATE VIEW vwPlacesFormLayouts AS SELECT form_short_name, layout_short_name, weight FROM form_layout;
CREATE VIEW vwTemplateArtifactsPartitions AS
	SELECT partition_id, artifact_id, "min", "max", package_id FROM artifact_partition ORDER BY partition_id, artifact_id;


-- =================================================================================================
-- 12. LOCATIONS (ships) AND THEIR CREWS
-- One location per LocationTypes member. They share one ship plan: the rooms a ship must have
-- (min > 0: bridge, engine room, living quarters, archives), the rooms it may have, and the
-- corridors (including a one-cell hatchway) that join them.
-- Rooms are laid out along the ship by the layout progression of their crew branch; the bridge
-- (Command) comes last. Crews: LARGE rooms hold 3 crew, MEDIUM 2, SMALL 1, plus their officers and
-- a captain.
-- =================================================================================================

CREATE TABLE location (
	id              INTEGER PRIMARY KEY,
	name            TEXT NOT NULL,
	short_name      TEXT NOT NULL UNIQUE,   -- PlacesTemplateManager.LocationTypes
	"desc"          TEXT NOT NULL,
	partitions_min  INTEGER NOT NULL,
	partitions_max  INTEGER NOT NULL,
	package         INTEGER NOT NULL DEFAULT 1 REFERENCES package(id)
);
INSERT INTO location (id, name, short_name, "desc", partitions_min, partitions_max) VALUES
	(1, 'Shuttle',         'SHUTTLE',    'A small transport',                   5, 10),
	(2, 'Hospital ship',   'MEDICAL',    'A floating hospital',                 5, 12),
	(3, 'Colony ship',     'COLONY',     'Carries settlers to a new world',     5, 14),
	(4, 'Cruiser',         'CRUISER',    'A fast warship',                      5, 12),
	(5, 'Battleship',      'BATTLESHIP', 'A heavy warship',                     5, 14),
	(6, 'Carrier',         'CARRIER',    'Carries fighters and drones',         5, 14),
	(7, 'Mining ship',     'MINING',     'Strips asteroids for ore',            5, 12),
	(8, 'Freighter',       'FREIGHTER',  'Hauls cargo between systems',         5, 12),
	(9, 'Research vessel', 'RESEARCH',   'A floating laboratory',               5, 12);

CREATE TABLE location_family (
	location_id  INTEGER NOT NULL REFERENCES location(id),
	family_name  TEXT NOT NULL,             -- PlacesTemplateManager.LocationFamilies
	family_desc  TEXT NOT NULL,
	PRIMARY KEY (location_id, family_name)
);
INSERT INTO location_family VALUES
	(1, 'CIVILIAN',    'Civilian vessels'),
	(2, 'CIVILIAN',    'Civilian vessels'),
	(3, 'CIVILIAN',    'Civilian vessels'),  (3, 'EXPLORATION', 'Vessels that go where no one has been'),
	(4, 'MILITARY',    'Warships'),
	(5, 'MILITARY',    'Warships'),
	(6, 'MILITARY',    'Warships'),
	(7, 'INDUSTRIAL',  'Working vessels'),
	(8, 'CIVILIAN',    'Civilian vessels'),  (8, 'INDUSTRIAL', 'Working vessels'),
	(9, 'EXPLORATION', 'Vessels that go where no one has been');

-- The ship plan shared by every location. Six rooms are mandatory, so that even the smallest
-- location (scale 0.5) has a room on its spine between the hatch and the far end.
-- Corridors have min = max = 0: they are only used to
-- join rooms.
CREATE TABLE ship_plan_rule (
	partition_id    INTEGER NOT NULL REFERENCES partition(id),
	form_short_name TEXT NOT NULL REFERENCES partition_form(short_name),
	weight          INTEGER NOT NULL,
	min_partitions  INTEGER NOT NULL,
	max_partitions  INTEGER NOT NULL,
	PRIMARY KEY (partition_id, form_short_name)
);
INSERT INTO ship_plan_rule VALUES
	(1,  'MEDIUM', 10, 1, 1),        -- Bridge
	(2,  'LARGE',  10, 1, 1),        -- Engine room
	(7,  'MEDIUM', 10, 1, 2),        -- Living quarters
	(18, 'SMALL',  10, 1, 1),        -- Archives
	(13, 'LARGE',  10, 1, 1),        -- Cargo hold
	(9,  'SMALL',  10, 0, 1),        -- Galley
	(12, 'SMALL',  10, 1, 2),        -- Storeroom
	(4,  'SMALL',  10, 0, 1),        -- Medical lab
	(5,  'SMALL',  10, 0, 1),        -- Tech lab
	(20, 'SM_CORRIDOR',    10, 0, 0),
	(20, 'ENT_CORRIDOR',    6, 0, 0),
	(20, 'SM_5_CORRIDOR',   6, 0, 0),
	(20, 'SM_7_CORRIDOR',   4, 0, 0),
	(20, 'SM_9_CORRIDOR',   2, 0, 0),
	(20, 'SM_11_CORRIDOR',  1, 0, 0);

CREATE TABLE crew_rank (
	rank_id                 INTEGER PRIMARY KEY,
	name                    TEXT NOT NULL,
	"desc"                  TEXT NOT NULL,
	min_crew_size_required  INTEGER NOT NULL,
	max_subordinates        INTEGER NOT NULL
);
INSERT INTO crew_rank VALUES
	(1, 'Captain', 'Commands the ship',           0, 4),
	(2, 'Officer', 'Runs a section of the ship',  4, 5),
	(3, 'Crewman', 'Does the work',               0, 0);

-- Every rank reports to one rank; the captain reports to itself.
CREATE TABLE crew_rank_hierarchy (
	rank_id     INTEGER PRIMARY KEY REFERENCES crew_rank(rank_id),
	reports_to  INTEGER NOT NULL REFERENCES crew_rank(rank_id)
);
INSERT INTO crew_rank_hierarchy VALUES (1, 1), (2, 1), (3, 2);

CREATE TABLE crew_branch (
	id                  INTEGER PRIMARY KEY,
	name                TEXT NOT NULL,
	"desc"              TEXT NOT NULL,
	layout_progression  INTEGER NOT NULL    -- order of the branch's rooms along the ship
);
INSERT INTO crew_branch VALUES
	(1, 'Support',     'Keeps the crew fed, housed and supplied', 1),
	(2, 'Engineering', 'Keeps the ship running',                  2),
	(3, 'Research',    'Studies whatever the ship finds',         3),
	(4, 'Command',     'Runs the ship',                           4);

CREATE TABLE crew_branch_rank (
	"rank"  INTEGER NOT NULL REFERENCES crew_rank(rank_id),
	branch  INTEGER NOT NULL REFERENCES crew_branch(id),
	PRIMARY KEY ("rank", branch)
);
INSERT INTO crew_branch_rank SELECT r.rank_id, b.id FROM crew_rank r CROSS JOIN crew_branch b;

-- The crew branches that work in each room, by weight; the first row of a room sets its place
-- along the ship.
CREATE TABLE partition_branch (
	branch       INTEGER NOT NULL REFERENCES crew_branch(id),
	"partition"  INTEGER NOT NULL REFERENCES partition(id),
	weight       INTEGER NOT NULL,
	PRIMARY KEY ("partition", branch)
);
INSERT INTO partition_branch VALUES
	(4, 1, 10),
	(2, 2, 10),
	(1, 3, 10),
	(3, 4, 10), (3, 5, 10), (3, 6, 10),
	(1, 7, 10), (1, 8, 10), (1, 9, 10), (1, 10, 10), (1, 11, 10), (1, 12, 10), (1, 13, 10),
	(2, 14, 10),
	(1, 15, 10),
	(3, 16, 10),
	(1, 17, 10),
	(3, 18, 10),
	(1, 19, 10),
	(1, 20, 1),
	(4, 21, 10);

CREATE VIEW vwPlacesLocationsAndFamilies AS
	SELECT l.id AS id, l.name AS name, l.short_name AS short_name, l."desc" AS "desc",
	       l.partitions_min AS partitions_min, l.partitions_max AS partitions_max,
	       f.family_name AS family_name, f.family_desc AS family_desc, l.package AS package
	FROM location l JOIN location_family f ON f.location_id = l.id
	ORDER BY l.id, f.family_name;
CREATE VIEW vwPlacesLocationsPartitions AS
	SELECT r.partition_id AS partition_id, l.id AS location_id, r.form_short_name AS partition_type_name,
	       r.weight AS weight, r.min_partitions AS min_partitions, r.max_partitions AS max_partitions
	FROM location l CROSS JOIN ship_plan_rule r
	ORDER BY l.id, r.partition_id, r.form_short_name;
CREATE VIEW vwPlacesCrewRanks AS
	SELECT rank_id, name, "desc", min_crew_size_required, max_subordinates FROM crew_rank ORDER BY rank_id;
CREATE VIEW vwPlacesCrewRanksHierarchy AS SELECT rank_id, reports_to FROM crew_rank_hierarchy ORDER BY rank_id;
CREATE VIEW vwPlacesCrewBranches AS SELECT id, name, "desc", layout_progression FROM crew_branch ORDER BY id;
CREATE VIEW vwPlacesCrewBranchRanks AS SELECT "rank", branch FROM crew_branch_rank ORDER BY "rank", branch;
CREATE VIEW vwPlacesPartitionBranches AS
	SELECT branch, "partition", weight FROM partition_branch ORDER BY "partition", branch;


-- =================================================================================================
-- 13. SECTORS AND DOMAINS
-- =================================================================================================

CREATE TABLE sector (
	id       INTEGER PRIMARY KEY,
	name     TEXT NOT NULL,
	"desc"   TEXT NOT NULL,
	package  INTEGER NOT NULL DEFAULT 1 REFERENCES package(id)
);
INSERT INTO sector (id, name, "desc") VALUES (1, 'The Drift', 'A graveyard of lost ships at the edge of charted space');

CREATE TABLE sector_location (
	location_id  INTEGER NOT NULL REFERENCES location(id),
	sector_id    INTEGER NOT NULL REFERENCES sector(id),
	weight       INTEGER NOT NULL,
	PRIMARY KEY (sector_id, location_id)
);
INSERT INTO sector_location SELECT id, 1, 10 FROM location;

CREATE TABLE domain (
	id       INTEGER PRIMARY KEY,
	name     TEXT NOT NULL,
	"desc"   TEXT NOT NULL,
	package  INTEGER NOT NULL DEFAULT 1 REFERENCES package(id)
);
INSERT INTO domain (id, name, "desc") VALUES (1, 'Outer Reach', 'Space no one patrols any more');

CREATE TABLE domain_sector (
	domain_id  INTEGER NOT NULL REFERENCES domain(id),
	sector_id  INTEGER NOT NULL REFERENCES sector(id),
	weight     INTEGER NOT NULL,
	PRIMARY KEY (domain_id, sector_id)
);
INSERT INTO domain_sector VALUES (1, 1, 100);

CREATE VIEW vwPlacesSectors          AS SELECT id, name, "desc", package FROM sector ORDER BY id;
CREATE VIEW vwPlacesSectorsLocations AS SELECT location_id, sector_id, weight FROM sector_location;
CREATE VIEW vwPlacesDomains          AS SELECT id, name, "desc", package FROM domain ORDER BY id;
CREATE VIEW vwPlacesDomainsSectors   AS SELECT domain_id, sector_id, weight FROM domain_sector;


-- =================================================================================================
-- 14. CAMPAIGNS
-- A new campaign looks up five stories by category and by a word in their name (eugenics, genetic,
-- harness, wormhole, graverobbers); each word must match exactly one story of its category. Each
-- story names its threat and the ships it happens on. The event-card decks are built in code.
-- =================================================================================================

CREATE TABLE story (
	story_id             INTEGER PRIMARY KEY,
	story_name           TEXT NOT NULL UNIQUE,
	story_desc           TEXT NOT NULL,
	category_short_name  TEXT NOT NULL,     -- CampaignTemplateManager.CampaignCategories
	weight               INTEGER NOT NULL
);
INSERT INTO story VALUES
	(1, 'The eugenics programme', 'A medical programme to breed a better crew has bred a plague instead.',           'TRANSCENDENCE', 10),
	(2, 'The genetic upgrade',    'Crews rewritten by genetic enhancement have stopped answering to anyone.',        'TRANSCENDENCE', 10),
	(3, 'The harness of souls',   'Something found in the dark has learned to wear the crews like suits.',           'MANHATTAN',     10),
	(4, 'The wormhole',           'A wormhole has opened among the ships, and things are coming through.',           'PORTAL',        10),
	(5, 'The graverobbers',       'Salvagers stripped the dead ships bare, and the dead did not rest.',              'KILLEDTHECAT',  10);

CREATE TABLE story_enemy (
	story_id  INTEGER NOT NULL REFERENCES story(story_id),
	agent_id  INTEGER NOT NULL REFERENCES agent_template(agent_id),
	weight    INTEGER NOT NULL,
	PRIMARY KEY (story_id, agent_id)
);
INSERT INTO story_enemy VALUES (1, 3, 100), (2, 4, 100), (3, 5, 100), (4, 7, 100), (5, 8, 100);

CREATE TABLE story_location (
	location_id  INTEGER NOT NULL REFERENCES location(id),
	story_id     INTEGER NOT NULL REFERENCES story(story_id),
	weight       INTEGER NOT NULL,
	PRIMARY KEY (story_id, location_id)
);
INSERT INTO story_location VALUES
	(2, 1, 10), (9, 1, 10), (3, 1, 10), (1, 1, 10),
	(9, 2, 10), (4, 2, 10), (5, 2, 10), (6, 2, 10),
	(7, 3, 10), (8, 3, 10), (3, 3, 10),
	(9, 4, 10), (6, 4, 10), (8, 4, 10), (1, 4, 10),
	(8, 5, 10), (7, 5, 10), (4, 5, 10), (5, 5, 10);

CREATE TABLE story_vector (
	story       INTEGER NOT NULL REFERENCES story(story_id),
	short_name  TEXT NOT NULL,              -- ThreatVectors
	weight      INTEGER NOT NULL,
	PRIMARY KEY (story, short_name)
);
INSERT INTO story_vector VALUES
	(1, 'PATHOGEN', 70), (1, 'INVASION', 30),
	(2, 'PATHOGEN', 60), (2, 'ARTIFACTS', 40),
	(3, 'ARTIFACTS', 100),
	(4, 'PORTAL', 100),
	(5, 'ARTIFACTS', 60), (5, 'INVASION', 40);

-- Side missions: every type, on any ship.
CREATE TABLE peripheral_mission (
	mission             INTEGER PRIMARY KEY,
	mission_short_name  TEXT NOT NULL UNIQUE,   -- PeripheralMissionTypes (exact case)
	mission_name        TEXT NOT NULL,
	mission_desc        TEXT NOT NULL
);
INSERT INTO peripheral_mission VALUES
	(1,  'CARGO_DROP',        'Cargo drop',          'Deliver cargo to a waiting ship'),
	(2,  'CARGO_PICKUP',      'Cargo pickup',        'Collect cargo from a ship'),
	(3,  'DISTRESS_PASSIVE',  'Distress beacon',     'Answer an automated distress beacon'),
	(4,  'DISTRESS_ACTIVE',   'Distress call',       'Answer a live distress call'),
	(5,  'CREW_TRANSFER',     'Crew transfer',       'Move crew between ships'),
	(6,  'TECH_DELIVER',      'Technology delivery', 'Deliver equipment to a ship'),
	(7,  'CRASH_SITE',        'Crash site',          'Search a ship that has crashed'),
	(8,  'POD_DISCOVER',      'Escape pod',          'Recover an escape pod'),
	(9,  'UNDER_ATTACK',      'Under attack',        'Help a ship under attack'),
	(10, 'ORDER_INVESTIGATE', 'Investigation',       'Find out what happened to a ship');

CREATE VIEW vwTemplateCampaignStories AS
	SELECT story_id, story_name, story_desc, category_short_name, weight FROM story ORDER BY story_id;
CREATE VIEW vwTemplateCampaignStoryForAgentsOfBaseVariants AS
	SELECT story_id, agent_id, weight FROM story_enemy ORDER BY story_id;
CREATE VIEW vwTemplateCampaignStoryLocation AS
	SELECT location_id, story_id, weight FROM story_location ORDER BY story_id, location_id;
CREATE VIEW vwTemplateCampaignStoriesVectors AS
	SELECT story, short_name, weight FROM story_vector ORDER BY story;
CREATE VIEW vwTemplateCampaignPeripheralMissionsAndLocations AS
	SELECT m.mission AS mission, m.mission_short_name AS mission_short_name, m.mission_name AS mission_name,
	       m.mission_desc AS mission_desc, l.id AS location_id, 10 AS weight
	FROM peripheral_mission m CROSS JOIN location l
	ORDER BY m.mission, l.id;


-- =================================================================================================
-- 15. WORDS
-- Each family of words feeds a word generator. Family 3 is the list of words generated names must
-- not contain. Families 1-13 name species (1 also cultist chants), 14 minerals, 15-17 technical
-- jargon. Every culture aspect draws the names of its ships and crews from its own family.
-- =================================================================================================

CREATE TABLE word (
	family  INTEGER NOT NULL,
	word    TEXT NOT NULL,
	PRIMARY KEY (family, word)
);
INSERT INTO word VALUES
	(1, 'azathar'), (1, 'vorunak'), (1, 'ishtemel'), (1, 'kharoum'), (1, 'velthra'), (1, 'omoruth'),
	(1, 'sennakar'), (1, 'ulvethis'), (1, 'zhaddur'), (1, 'moraketh'), (1, 'theluun'), (1, 'qorvash'),
	(2, 'amari'), (2, 'belen'), (2, 'corimo'), (2, 'delani'), (2, 'elira'), (2, 'fenaro'),
	(2, 'galen'), (2, 'hosani'), (2, 'ilaro'), (2, 'jevani'), (2, 'kalima'), (2, 'lorien'),
	(3, 'idiot'), (3, 'moron'), (3, 'stupid'), (3, 'bastard'), (3, 'wanker'), (3, 'cretin'),
	(4, 'sslith'), (4, 'vexxar'), (4, 'shazrik'), (4, 'nyxil'), (4, 'zessil'), (4, 'kriss'),
	(4, 'vashk'), (4, 'sarrix'), (4, 'xilith'), (4, 'zzarek'), (4, 'skrill'), (4, 'vessik'),
	(5, 'lumia'), (5, 'sereno'), (5, 'olalu'), (5, 'maiana'), (5, 'tiloa'), (5, 'nuelo'),
	(5, 'awena'), (5, 'loela'), (5, 'miralu'), (5, 'enolia'), (5, 'paloma'), (5, 'suvela'),
	(6, 'korgrad'), (6, 'brastok'), (6, 'durmek'), (6, 'grokstad'), (6, 'hammerk'), (6, 'trobolt'),
	(6, 'vulkran'), (6, 'stahlgar'), (6, 'brenkor'), (6, 'drossel'), (6, 'gritmar'), (6, 'kolbrak'),
	(7, 'verdan'), (7, 'sylvara'), (7, 'thalia'), (7, 'fernwy'), (7, 'mossen'), (7, 'rilleth'),
	(7, 'brindle'), (7, 'aldera'), (7, 'weylin'), (7, 'yarrow'), (7, 'linden'), (7, 'hazelin'),
	(8, 'imperax'), (8, 'dominar'), (8, 'vastrum'), (8, 'conquel'), (8, 'regnath'), (8, 'magnus'),
	(8, 'praxton'), (8, 'exarch'), (8, 'tribunor'), (8, 'castrum'), (8, 'aquilon'), (8, 'legatus'),
	(9, 'solus'), (9, 'unnar'), (9, 'ekkerd'), (9, 'vendt'), (9, 'ossark'), (9, 'ivvan'),
	(9, 'rokke'), (9, 'eldrin'), (9, 'tobbe'), (9, 'ulfar'), (9, 'jorrik'), (9, 'haakon'),
	(10, 'comara'), (10, 'tovari'), (10, 'unita'), (10, 'kolekta'), (10, 'sodrin'), (10, 'parita'),
	(10, 'amicor'), (10, 'fraterna'), (10, 'comuna'), (10, 'brattel'), (10, 'sestra'), (10, 'drugar'),
	(11, 'hermek'), (11, 'solitan'), (11, 'veilor'), (11, 'murrow'), (11, 'ostrin'), (11, 'quietor'),
	(11, 'enclave'), (11, 'umbren'), (11, 'hollis'), (11, 'secluda'), (11, 'wardon'), (11, 'cloister'),
	(12, 'karnag'), (12, 'brutok'), (12, 'skarr'), (12, 'gorrash'), (12, 'vrakkon'), (12, 'dethrak'),
	(12, 'ragnor'), (12, 'krull'), (12, 'maulgar'), (12, 'grimtooth'), (12, 'zarkon'), (12, 'warhak'),
	(13, 'quelloid'), (13, 'ambrith'), (13, 'tessarine'), (13, 'orbulan'), (13, 'chitrax'), (13, 'pelloran'),
	(13, 'xenoth'), (13, 'glissant'), (13, 'myriad'), (13, 'vorpal'), (13, 'zentari'), (13, 'nebulon'),
	(14, 'carbonite'), (14, 'ferrosite'), (14, 'iridium'), (14, 'palladine'), (14, 'quartzine'), (14, 'rhodium'),
	(14, 'selenite'), (14, 'tantalum'), (14, 'ytterite'), (14, 'zirconia'), (14, 'beryllite'), (14, 'osmiride'),
	(15, 'quantum'), (15, 'harmonic'), (15, 'recursive'), (15, 'inverted'), (15, 'polarised'), (15, 'tachyonic'),
	(15, 'subspace'), (15, 'isolinear'), (15, 'phased'), (15, 'neural'), (15, 'gravitic'), (15, 'ionic'),
	(16, 'flux'), (16, 'plasma'), (16, 'lattice'), (16, 'field'), (16, 'matrix'), (16, 'resonance'),
	(16, 'particle'), (16, 'photon'), (16, 'vector'), (16, 'spectrum'), (16, 'carrier'), (16, 'waveform'),
	(17, 'capacitor'), (17, 'regulator'), (17, 'inducer'), (17, 'manifold'), (17, 'coupling'), (17, 'emitter'),
	(17, 'array'), (17, 'converter'), (17, 'stabiliser'), (17, 'conduit'), (17, 'modulator'), (17, 'actuator');

CREATE TABLE culture_aspect_word_family (
	culture_aspect  INTEGER PRIMARY KEY REFERENCES culture_aspect(id),
	word_family     INTEGER NOT NULL
);
INSERT INTO culture_aspect_word_family VALUES
	(1, 2), (2, 4), (3, 5), (4, 6), (5, 7), (6, 8), (7, 9), (8, 10), (9, 11), (10, 12);

CREATE VIEW vwWordThemes AS SELECT family, word FROM word ORDER BY family, word;
CREATE VIEW vwCultureAspectThemedWords AS
	SELECT word_family, culture_aspect FROM culture_aspect_word_family ORDER BY culture_aspect;


-- =================================================================================================
-- 16. VIEWS NAMED BY CODE THAT NOTHING CALLS (the *TemplateBuilder classes and
--     RootTemplateManager.GetConnectionTemplates), kept so those queries run.
-- =================================================================================================

CREATE VIEW vwTemplatePackageDomains AS
	SELECT id AS domain_id, name AS domain_name, "desc" AS domain_description, package AS domain_package_id
	FROM domain;
CREATE VIEW vwTemplateDomainsSectors AS
	SELECT ds.domain_id AS domain_id, s.id AS sector_id, s.name AS sector_name, s."desc" AS sector_desc,
	       ds.weight AS weight, s.package AS sector_package_id
	FROM domain_sector ds JOIN sector s ON s.id = ds.sector_id;
CREATE VIEW vwTemplateSectorLocations AS
	SELECT sl.sector_id AS sector_id, l.id AS location_id, l.name AS location_name, l."desc" AS location_desc,
	       l.partitions_min AS partitions_min, l.partitions_max AS partitions_max, sl.weight AS weight,
	       l.package AS location_package_id
	FROM sector_location sl JOIN location l ON l.id = sl.location_id;
CREATE VIEW vwTemplateLocationLayouts AS
	SELECT l.id AS location_id, f.id AS form_id, r.weight AS weight, l.package AS form_package_id
	FROM location l CROSS JOIN ship_plan_rule r JOIN partition_form f ON f.short_name = r.form_short_name;
CREATE VIEW vwTemplateLocationPartitions AS
	SELECT l.id AS location_id, p.id AS partition_id, p.name AS partition_name, p."desc" AS partition_desc,
	       COALESCE((SELECT y.id FROM form_layout fl JOIN layout y ON y.short_name = fl.layout_short_name
	                 WHERE fl.form_short_name = f.short_name ORDER BY y.id LIMIT 1), -1) AS layout_id,
	       COALESCE((SELECT y.name FROM form_layout fl JOIN layout y ON y.short_name = fl.layout_short_name
	                 WHERE fl.form_short_name = f.short_name ORDER BY y.id LIMIT 1), '') AS layout_name,
	       f.width AS partition_width, f.height AS partition_height,
	       r.min_partitions AS min_partitions, r.max_partitions AS max_partitions, r.weight AS weight,
	       p.package AS partition_package_id
	FROM location l CROSS JOIN ship_plan_rule r
	JOIN partition p ON p.id = r.partition_id
	JOIN partition_form f ON f.short_name = r.form_short_name;
CREATE VIEW vwTemplateLocationPartitionsConnections AS
	SELECT location_id, partition_id, partition_name, partition_desc, layout_id, layout_name,
	       partition_width, partition_height, partition_package_id
	FROM vwTemplateLocationPartitions
	WHERE partition_id IN (SELECT id FROM partition WHERE short_name = 'CORRIDOR');
