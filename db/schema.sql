-- Schéma de la base : les tables et colonnes que nomment les requêtes des parties, dans leur
-- forme la plus simple. Les clés sont no_<table>. Les colonnes t_... sont tenues à jour par la
-- base (déclencheurs) depuis d'autres lignes.

CREATE TABLE societe (no_societe bigserial PRIMARY KEY, nom text);

CREATE TABLE magasin (
  no_magasin bigserial PRIMARY KEY, code_magasin int, ordre_magasin int, nom text, ville text,
  no_societe bigint, code_depot int, t_nomsociete text);

CREATE TABLE niveau1 (no_niveau1 bigserial PRIMARY KEY, libelle text);
CREATE TABLE niveau2 (no_niveau2 bigserial PRIMARY KEY, libelle text);
CREATE TABLE niveau3 (no_niveau3 bigserial PRIMARY KEY, libelle text);
CREATE TABLE niveau4 (no_niveau4 bigserial PRIMARY KEY, libelle text);
CREATE TABLE modele (no_modele bigserial PRIMARY KEY, code_modele text);
CREATE TABLE critmod (
  no_critmod bigserial PRIMARY KEY, no_modele bigint, no_collection bigint,
  no_niveau1 bigint, no_niveau2 bigint, no_niveau3 bigint, no_niveau4 bigint);

CREATE TABLE code (no_code bigserial PRIMARY KEY, code text, type int);
CREATE TABLE critcode (no_critcode bigserial PRIMARY KEY, no_code bigint, no_critmod bigint, no_libtaille bigint);

CREATE TABLE article (
  no_article bigserial PRIMARY KEY, no_critmod bigint, no_libtaille bigint, no_magasin bigint,
  qtraem numeric DEFAULT 0, qcip numeric DEFAULT 0);

CREATE TABLE invent (no_invent bigserial PRIMARY KEY, libelle text, newformat boolean);
CREATE TABLE invmagasin (no_invmagasin bigserial PRIMARY KEY, no_invent bigint, no_magasin bigint);
CREATE TABLE invnewcritmod (no_invnewcritmod bigserial PRIMARY KEY, no_invent bigint, no_critmod bigint);
CREATE TABLE invnewarticle (no_invnewarticle bigserial PRIMARY KEY, no_article bigint, no_invmagasin bigint, qsi int DEFAULT 0);

CREATE TABLE barreent (
  no_barreent bigserial PRIMARY KEY, libelle text, date_modif timestamp, no_magasin bigint,
  no_magasinlien bigint, no_invent bigint, no_soldeentete bigint, ndemarque bigint,
  soustype bigint, coef_pa numeric, typeent int, t_qte int DEFAULT 0);

-- les bits bas (14) du numéro d'une ligne saisie portent le NUR du poste qui l'a créée
CREATE SEQUENCE barrecode_seq;
CREATE TABLE barrecode (
  no_barrecode bigint PRIMARY KEY DEFAULT nextval('barrecode_seq') * 16384 + COALESCE(NULLIF(current_setting('backend.nur', true), ''), '0')::int,
  no_barreent bigint, code text, qte int, date_modif timestamp, codeid text, pa numeric, pv numeric,
  maj int DEFAULT 0);

-- t_nomsociete : nom de la société du magasin
CREATE FUNCTION magasin_t_nomsociete() RETURNS trigger AS $$
BEGIN
  NEW.t_nomsociete := (SELECT nom FROM societe WHERE no_societe = NEW.no_societe);
  RETURN NEW;
END $$ LANGUAGE plpgsql;
CREATE TRIGGER magasin_t_nomsociete BEFORE INSERT OR UPDATE ON magasin FOR EACH ROW EXECUTE FUNCTION magasin_t_nomsociete();

-- t_qte : quantité saisie de l'entête, somme de ses lignes
CREATE FUNCTION barreent_t_qte() RETURNS trigger AS $$
BEGIN
  UPDATE barreent SET t_qte = (SELECT COALESCE(sum(qte), 0) FROM barrecode WHERE barrecode.no_barreent = barreent.no_barreent)
   WHERE no_barreent IN (NEW.no_barreent, OLD.no_barreent);
  RETURN NULL;
END $$ LANGUAGE plpgsql;
CREATE TRIGGER barreent_t_qte AFTER INSERT OR UPDATE OR DELETE ON barrecode FOR EACH ROW EXECUTE FUNCTION barreent_t_qte();

-- Mouvements de stock : un entête, un mouvement par magasin (sens -1 émetteur, +1 récepteur,
-- no_magasinlien l'autre magasin), ses lignes par modèle et ses détails par article (taille)
CREATE TABLE libtaille (no_libtaille bigserial PRIMARY KEY, ordre int, libelle text);
CREATE TABLE mvtent (
  no_mvtent bigserial PRIMARY KEY, libelle text, datetra timestamp, coef_pa numeric, typereal int,
  typeuniversal bigint, no_collection bigint, valide boolean DEFAULT false, date_modif timestamp);
CREATE TABLE mvtmagasin (
  no_mvtmagasin bigserial PRIMARY KEY, no_mvtent bigint, no_magasin bigint, no_magasinlien bigint,
  sens int, maj int DEFAULT 0, datevaleur timestamp, t_dateoriginale timestamp,
  t_qt_cde numeric DEFAULT 0, t_qt_mvtcde numeric DEFAULT 0, t_qt_a numeric DEFAULT 0);
CREATE TABLE mvtlig (no_mvtlig bigserial PRIMARY KEY, no_mvtmagasin bigint, no_critmod bigint, pm boolean DEFAULT false, coef_pa numeric);
CREATE TABLE mvtdet (
  no_mvtdet bigserial PRIMARY KEY, no_mvtlig bigint, no_article bigint,
  qt_cde numeric DEFAULT 0, qt_mvt numeric DEFAULT 0, qt_mvtcde numeric DEFAULT 0, qt_a numeric DEFAULT 0);
CREATE TABLE mvtdetdate (no_mvtdetdate bigserial PRIMARY KEY, no_mvtdet bigint, qt_mvt numeric, qt_mvtcde numeric, datevaleur timestamp);
-- transfert créé (mouvement récepteur) et mouvements des commandes qu'il prend en compte
CREATE TABLE mvtlien (no_mvtlien bigserial PRIMARY KEY, no_mvtmagasin bigint, no_mvtmagasincde bigint);

-- t_dateoriginale : date du transfert de l'entête
CREATE FUNCTION mvtmagasin_t_dateoriginale() RETURNS trigger AS $$
BEGIN
  NEW.t_dateoriginale := (SELECT datetra FROM mvtent WHERE no_mvtent = NEW.no_mvtent);
  RETURN NEW;
END $$ LANGUAGE plpgsql;
CREATE TRIGGER mvtmagasin_t_dateoriginale BEFORE INSERT OR UPDATE OF no_mvtent ON mvtmagasin FOR EACH ROW EXECUTE FUNCTION mvtmagasin_t_dateoriginale();

-- t_qt_cde, t_qt_mvtcde, t_qt_a : totaux des détails du mouvement
CREATE FUNCTION mvtmagasin_t_qt() RETURNS trigger AS $$
BEGIN
  UPDATE mvtmagasin SET (t_qt_cde, t_qt_mvtcde, t_qt_a) =
    (SELECT COALESCE(sum(d.qt_cde), 0), COALESCE(sum(d.qt_mvtcde), 0), COALESCE(sum(d.qt_a), 0)
       FROM mvtdet AS d JOIN mvtlig AS l USING(no_mvtlig) WHERE l.no_mvtmagasin = mvtmagasin.no_mvtmagasin)
   WHERE no_mvtmagasin IN (SELECT no_mvtmagasin FROM mvtlig WHERE no_mvtlig IN (NEW.no_mvtlig, OLD.no_mvtlig));
  RETURN NULL;
END $$ LANGUAGE plpgsql;
CREATE TRIGGER mvtmagasin_t_qt AFTER INSERT OR UPDATE OR DELETE ON mvtdet FOR EACH ROW EXECUTE FUNCTION mvtmagasin_t_qt();

-- Accès des applications externes (appareils et associations) et profils des utilisateurs
CREATE TABLE profil (no_profil bigserial PRIMARY KEY, libelle text);
CREATE TABLE app_externe (
  no_app_externe bigserial PRIMARY KEY, guid text, titre text, no_profil bigint, suspendu boolean DEFAULT false,
  launcher_mode boolean DEFAULT false, apps text, options text, date_modif timestamp);
